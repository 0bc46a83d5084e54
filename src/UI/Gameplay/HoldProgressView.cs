using _Project.Develop.Runtime.UI.CommonViews;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Hold-to-use progress, 0..1, shown on a bar.
    /// </summary>
    public sealed class HoldProgressView : Bar
    {
        public void SetProgress(float progress) =>
            UpdateValue(progress);
    }
}

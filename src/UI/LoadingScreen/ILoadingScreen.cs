/*
 * Declares a loading screen that can be shown and hidden and reports whether it is showing.
 */
namespace _Project.Develop.Runtime.UI.LoadingScreen
{
    public interface ILoadingScreen
    {
        bool IsShow { get; }

        void Show();
        void Hide();
    }
}

/*
 * Collects view identifier strings as constants, each equal to its own name. IView re-exposes
 * TestPopup from here, so the two always hold the same value.
 */
namespace _Project.Develop.Runtime.UI.Core
{
    public static class ViewIDs
    {
        public const string TestPopup = "TestPopup";
        public const string ConfirmPopup = "ConfirmPopup";
        public const string SettingsPopup = "SettingsPopup";
        public const string PausePopup = "PausePopup";
        public const string WorldInteractionPrompt = "WorldInteractionPrompt";
        public const string Dialogue = "Dialogue";
        public const string MainSceneScreen = "MainSceneScreen";
    }
}

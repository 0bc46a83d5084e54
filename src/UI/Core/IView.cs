namespace _Project.Develop.Runtime.UI.Core
{
    // View technical IDs
    public interface IView
    {
        /// <summary>
        /// Same string as ViewIDs.TestPopup; both names give one value.
        /// </summary>
        const string TestPopup = ViewIDs.TestPopup;
    }
}

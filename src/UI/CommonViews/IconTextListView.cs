/*
 * A list view made only of IconTextView elements.
 */
namespace _Project.Develop.Runtime.UI.CommonViews
{
    public class IconTextListView : ElementsListView<IconTextView> { }
}

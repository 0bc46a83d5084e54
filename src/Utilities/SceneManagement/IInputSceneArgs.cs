/*
 * An empty class with no members, so its instances carry no data.
 */
namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    public class IInputSceneArgs
    {
    }
}

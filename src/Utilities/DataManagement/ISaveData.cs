namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    /// <summary>
    /// Marks a type that ISaveLoadService stores, one save for each type.
    /// </summary>
    public interface ISaveData
    {
    }
}

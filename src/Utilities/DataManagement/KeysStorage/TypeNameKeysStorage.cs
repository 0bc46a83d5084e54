namespace _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage
{
    /// <summary>
    /// The key of a data type is its name, e.g. "SettingsData".
    /// </summary>
    public class TypeNameKeysStorage : IDataKeysStorage
    {
        public string GetKeyFor<TData>() where TData : ISaveData => typeof(TData).Name;
    }
}

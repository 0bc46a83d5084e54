/*
 * Declares a component that reads its state from a save-data object.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    public interface IDataReader<TData> where TData : ISaveData
    {
        void ReadFrom(TData data);
    }
}

/*
 * Declares a component that writes its state into a save-data object.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement.DataProviders
{
    public interface IDataWriter<TData> where TData : ISaveData
    {
        void WriteTo(TData data);
    }
}

/*
 * Converts any data to a string and back to a requested type.
 */
namespace _Project.Develop.Runtime.Utilities.DataManagement.Serializers
{
    public interface IDataSerializer
    {
        string Serialize<TData>(TData data);
        TData Deserialize<TData>(string serializedData);
    }
}

using System.Text.Json;
using System.Text.Json.Serialization;

namespace _Project.Develop.Runtime.Utilities.DataManagement.Serializers
{
    /// <summary>
    /// Public properties as indented JSON, enums by name. NaN and infinities are written as named
    /// literals, so a validator can reject them after loading.
    /// </summary>
    public class JsonDataSerializer : IDataSerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new JsonStringEnumConverter() }
        };

        public string Serialize<TData>(TData data) => JsonSerializer.Serialize(data, Options);

        public TData Deserialize<TData>(string serializedData) => JsonSerializer.Deserialize<TData>(serializedData, Options);
    }
}

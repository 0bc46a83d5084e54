using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.DataManagement.DataRepository
{
    /// <summary>
    /// Keeps each key in "&lt;key&gt;.json" under Application.persistentDataPath, read at each call.
    /// The work is synchronous and the tasks come back complete, so no await waits for a frame.
    /// </summary>
    public class FileDataRepository : IDataRepository
    {
        /// <summary>
        /// Returns null when the key has no file.
        /// </summary>
        public Task<string> ReadAsync(string key)
        {
            string path = PathFor(key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public Task WriteAsync(string key, string serializedData)
        {
            string path = PathFor(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Written aside and then moved, so a failed write never leaves half a file.
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, serializedData);
            File.Move(temporary, path, true);
            return Task.CompletedTask;
        }

        public Task RemoveAsync(string key)
        {
            File.Delete(PathFor(key));
            return Task.CompletedTask;
        }

        public Task<bool> ExistsAsync(string key) => Task.FromResult(File.Exists(PathFor(key)));

        private static string PathFor(string key) => Path.Combine(Application.persistentDataPath, key + ".json");
    }
}

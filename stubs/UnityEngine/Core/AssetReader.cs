// Stand-in for Unity's asset deserialization (engine): prefabs and ScriptableObjects from the asset JSON format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class AssetReader
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static bool _loadedFolder;

        internal static Object Read(string json, string path)
        {
            using JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
            JsonElement root = document.RootElement;
            if (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _))
            {
                return ReadPrefab(root, Path.GetFileName(path));
            }
            Type type = FindType(root.GetProperty("type").GetString());
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            if (root.TryGetProperty("fields", out JsonElement fields))
            {
                ApplyFields(asset, fields, null);
            }
            (asset as ScriptableObject)?.RunCreationMessages();
            return asset;
        }

        // The tree is built first (no scene, no messages), then fields are set so refs can find any object of it.
        private static GameObject ReadPrefab(JsonElement root, string name)
        {
            var pending = new List<(Object, JsonElement)>();
            GameObject go;
            EngineLoop.AssetDepth++;
            try
            {
                go = Build(root, null, pending, name);
            }
            finally
            {
                EngineLoop.AssetDepth--;
            }
            foreach ((Object target, JsonElement fields) in pending)
            {
                ApplyFields(target, fields, go);
            }
            return go;
        }

        private static GameObject Build(JsonElement element, Transform parent, List<(Object, JsonElement)> pending, string defaultName)
        {
            var go = new GameObject(element.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName);
            if (element.TryGetProperty("active", out JsonElement active))
            {
                go._activeSelf = active.GetBoolean();
            }
            if (parent != null)
            {
                go._transform.AttachTo(parent);
            }
            var claimed = new HashSet<Component> { go._transform };
            if (element.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    Type type = FindType(entry.GetProperty("type").GetString());
                    // Reuse what RequireComponent already added for an earlier entry.
                    Component component = go._components.FirstOrDefault(c => c.GetType() == type && !claimed.Contains(c)) ?? go.AddComponent(type);
                    if (component == null)
                    {
                        continue;
                    }
                    claimed.Add(component);
                    if (entry.TryGetProperty("fields", out JsonElement fields))
                    {
                        pending.Add((component, fields));
                    }
                }
            }
            if (element.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    Build(child, go._transform, pending, "GameObject");
                }
            }
            return go;
        }

        private static void ApplyFields(object target, JsonElement fields, GameObject context)
        {
            foreach (JsonProperty property in fields.EnumerateObject())
            {
                if (!SerializedFields.TrySet(target, property.Name, property.Value, context))
                {
                    // This stub warns about a field name that matches no field. Unity drops such
                    // serialized data without a message.
                    Debug.LogWarning($"Asset field '{property.Name}' not found on {target.GetType().Name}.");
                }
            }
        }

        internal static object ReadValue(JsonElement e, Type type, GameObject context)
        {
            if (e.ValueKind == JsonValueKind.Object && (typeof(Object).IsAssignableFrom(type) || type.IsInterface))
            {
                if (e.TryGetProperty("ref", out JsonElement reference))
                {
                    return ResolveRef(context, reference.GetString(), type);
                }
                if (e.TryGetProperty("asset", out JsonElement asset))
                {
                    Object loaded = Resources.Load(asset.GetString(), type.IsInterface ? typeof(Object) : type);
                    return loaded is GameObject go && type.IsInterface ? go.GetComponent(type) : loaded;
                }
            }
            if (type == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (type.IsPrimitive && e.ValueKind == JsonValueKind.Number)
            {
                return SerializedFields.Convert(e.GetDouble(), type, context);
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                float F(int i) => i < e.GetArrayLength() ? e[i].GetSingle() : 0f;
                if (type == typeof(Vector2)) return new Vector2(F(0), F(1));
                if (type == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
                if (type == typeof(Quaternion)) return e.GetArrayLength() == 4 ? new Quaternion(F(0), F(1), F(2), F(3)) : Quaternion.Euler(F(0), F(1), F(2));
                if (type == typeof(Color)) return new Color(F(0), F(1), F(2), e.GetArrayLength() > 3 ? F(3) : 1f);
                if (type.IsArray)
                {
                    Type elementType = type.GetElementType();
                    Array array = Array.CreateInstance(elementType, e.GetArrayLength());
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(ReadValue(e[i], elementType, context), i);
                    }
                    return array;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ReadValue(item, type.GetGenericArguments()[0], context));
                    }
                    return list;
                }
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                object instance = type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                ApplyFields(instance, e, context);
                return instance;
            }
            if (e.ValueKind == JsonValueKind.String)
            {
                return SerializedFields.Convert(e.GetString(), type, context);
            }
            if (e.ValueKind == JsonValueKind.Number)
            {
                return SerializedFields.Convert(e.GetDouble(), type, context);
            }
            throw new FormatException($"Can't read a {type.Name} from {e.GetRawText()}.");
        }

        // {"ref": "Child/Grandchild"}: that object of the same file, or its component of the wanted type.
        private static object ResolveRef(GameObject root, string path, Type type)
        {
            Transform target = root == null ? null : path.Length == 0 ? root._transform : root._transform.Find(path);
            if (target == null)
            {
                Debug.LogWarning($"Asset ref '{path}' not found{(root == null ? " (refs work in prefabs only)" : " in " + root.name)}.");
                return null;
            }
            return type == typeof(GameObject) || type == typeof(Object) ? target._gameObject : target.GetComponent(type);
        }

        // A full type name, or a short name looked up in the loaded (then the application's) assemblies.
        internal static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type type))
            {
                return type;
            }
            type = Search(name);
            if (type == null && !_loadedFolder)
            {
                _loadedFolder = true;
                foreach (string dll in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        Assembly.Load(AssemblyName.GetAssemblyName(dll));
                    }
                    catch (Exception)
                    {
                        // Not a loadable managed assembly.
                    }
                }
                type = Search(name);
            }
            // In this stub an unknown type name throws, and the whole read fails. Unity still
            // loads a prefab whose script is missing and only warns about that component.
            return _types[name] = type ?? throw new TypeLoadException($"Asset type '{name}' not found.");
        }

        private static Type Search(string name)
        {
            Type[] all = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(Types)
                .ToArray();
            return all.FirstOrDefault(t => t.FullName == name)
                ?? all.Where(t => t.Name == name).OrderBy(t => typeof(Object).IsAssignableFrom(t) ? 0 : 1).FirstOrDefault();
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}

// Stand-in for UnityEngine.InputSystem.InputActionAsset and InputActionMap (Input System package): maps read from .inputactions JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Serialized state: "_json", the .inputactions text. The maps are built from it on first
    /// use, so a copy made by Object.Instantiate gets maps and actions of its own.
    /// </summary>
    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] private string _json;
        [NonSerialized] private List<InputActionMap> _maps;

        private List<InputActionMap> Maps => _maps ??= Build(out _);

        public static InputActionAsset FromJson(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }

            var asset = CreateInstance<InputActionAsset>();
            asset._json = json;
            asset._maps = asset.Build(out string assetName);
            asset.name = assetName ?? string.Empty;
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names match, compared without case; unlike Unity, a map's ID is never found
            // here.
            InputActionMap map = Maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));

            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            }

            return map;
        }

        /// <summary>"Map/Action", or "Action" searched in every map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            InputAction action = null;

            if (slash >= 0)
            {
                action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else
            {
                foreach (InputActionMap map in Maps)
                {
                    action ??= map.FindAction(actionNameOrId);
                }
            }

            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            }

            return action;
        }

        public void Enable() => Maps.ForEach(map => map.Enable());

        public void Disable() => Maps.ForEach(map => map.Disable());

        private void OnDestroy() => _maps?.ForEach(map => map.Disable());

        private List<InputActionMap> Build(out string assetName)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using JsonDocument document = JsonDocument.Parse(string.IsNullOrEmpty(_json) ? "{}" : _json, options);
            JsonElement root = document.RootElement;
            var maps = new List<InputActionMap>();
            assetName = Text(root, "name");

            foreach (JsonElement mapJson in Items(root, "maps"))
            {
                var map = new InputActionMap(Text(mapJson, "name"), this);

                foreach (JsonElement actionJson in Items(mapJson, "actions"))
                {
                    string typeName = Text(actionJson, "type");
                    map.Add(new InputAction(
                        Text(actionJson, "name"),
                        string.IsNullOrEmpty(typeName) ? InputActionType.Value : Enum.Parse<InputActionType>(typeName, true),
                        Text(actionJson, "expectedControlType"),
                        map));
                }

                foreach (JsonElement bindingJson in Items(mapJson, "bindings"))
                {
                    // The "interactions", "processors" and "groups" fields are not read, so unlike
                    // Unity they have no effect on these bindings.
                    var binding = new InputBinding
                    {
                        name = Text(bindingJson, "name"),
                        path = Text(bindingJson, "path"),
                        action = Text(bindingJson, "action"),
                        isComposite = Flag(bindingJson, "isComposite"),
                        isPartOfComposite = Flag(bindingJson, "isPartOfComposite")
                    };
                    // The action is looked up by name in this map alone; a binding whose action is
                    // not found is dropped without an error.
                    map.FindAction(binding.action)?.AddBinding(binding);
                }

                maps.Add(map);
            }

            return maps;
        }

        private static IEnumerable<JsonElement> Items(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement items) && items.ValueKind == JsonValueKind.Array
                ? items.EnumerateArray()
                : Array.Empty<JsonElement>();

        private static string Text(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

        private static bool Flag(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.True;
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        internal InputActionMap(string name, InputActionAsset asset)
        {
            this.name = name;
            this.asset = asset;
        }

        public string name { get; }
        public InputActionAsset asset { get; }
        public bool enabled => _actions.Exists(action => action.enabled);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = _actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));

            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            }

            return action;
        }

        public void Enable() => _actions.ForEach(action => action.Enable());

        public void Disable() => _actions.ForEach(action => action.Disable());

        internal void Add(InputAction action) => _actions.Add(action);
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        /// <summary>
        /// No overrides exist here, so this is always the path; in Unity it gives overridePath when
        /// one is set.
        /// </summary>
        public string effectivePath => path;
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
    }

    /// <summary>Serialized state: none; a reference made by Create points at its action.</summary>
    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action;

        public static InputActionReference Create(InputAction action)
        {
            if (action == null)
            {
                return null;
            }

            var reference = CreateInstance<InputActionReference>();
            reference._action = action;
            reference.name = action.ToString();
            return reference;
        }
    }
}

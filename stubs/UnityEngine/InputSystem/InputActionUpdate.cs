// Stand-in for the Input System's per-frame update: devices, then every enabled action, in EngineLoop.EarlyUpdate.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine.InputSystem
{
    internal static class InputActionUpdate
    {
        internal static readonly List<InputAction> Enabled = new List<InputAction>();

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            EngineLoop.EarlyUpdate += Update;
            EngineLoop.Resetting += Reset;
            // Assets come straight from the JSON text, and their name keeps the ".inputactions"
            // extension, unlike an imported Unity asset.
            Resources.RegisterLoader(".inputactions", (text, path) =>
            {
                InputActionAsset asset = InputActionAsset.FromJson(text);
                asset.name = Path.GetFileName(path);
                return asset;
            });
        }

        private static void Update()
        {
            Keyboard.current.Update();
            Mouse.current.Update();

            // A copy: callbacks may enable or disable actions.
            foreach (InputAction action in Enabled.ToArray())
            {
                action.Update();
            }
        }

        private static void Reset()
        {
            foreach (InputAction action in Enabled)
            {
                action.Drop();
            }

            Enabled.Clear();
            Keyboard.current.Clear();
            Mouse.current.Clear();
        }
    }
}

/*
 * Maps input control paths to hint sprites, set up as a list of entries in a ScriptableObject
 * asset.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.UI.Interaction
{
    [CreateAssetMenu(fileName = "InputHintIconsConfig", menuName = "Configs/UI/Interaction/Interaction Hint Icons")]
    public sealed class InputHintIconsConfig : ScriptableObject
    {
        [SerializeField] private Entry[] _icons = Array.Empty<Entry>();

        /// <summary>
        /// Scans linearly, ignoring case. With duplicate paths the first entry wins. Returns null
        /// when nothing matches.
        /// </summary>
        public Sprite Find(string controlPath)
        {
            foreach (var icon in _icons)
                if (string.Equals(icon.ControlPath, controlPath, StringComparison.OrdinalIgnoreCase))
                    return icon.Sprite;
            return null;
        }

        [Serializable] private struct Entry { public string ControlPath; public Sprite Sprite; }
    }
}

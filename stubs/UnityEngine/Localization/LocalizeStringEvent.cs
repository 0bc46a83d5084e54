// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent (Localization package): keeps a
// label on a table entry. Unity binds its update event to the label's text in the editor; here it sets
// the TMP_Text of its own object, when enabled and whenever the selected locale changes.
// Serialized field: "_stringReference" ({"_table": "UI", "_entry": "Play"}).
using TMPro;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString _stringReference;

        private void OnEnable() => _stringReference.StringChanged += UpdateString;

        private void OnDisable() => _stringReference.StringChanged -= UpdateString;

        private void UpdateString(string value) => GetComponent<TMP_Text>().text = value;
    }
}

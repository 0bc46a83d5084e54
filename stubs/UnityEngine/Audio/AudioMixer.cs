// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (engine): mixer assets that keep their exposed float parameters.
// AudioMixer serialized field: "_exposedParameters" (string array), e.g. {"type": "AudioMixer", "fields": {"_exposedParameters": ["MasterVolume"]}}.
// AudioMixerGroup serialized field: "_audioMixer" ({"asset": "Audio/MainMixer"}); its name is the asset's name.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private string[] _exposedParameters = new string[0];

        [System.NonSerialized] private Dictionary<string, float> _values;

        // False, and nothing kept, for a name the mixer does not expose.
        public bool SetFloat(string name, float value)
        {
            if (System.Array.IndexOf(_exposedParameters, name) < 0)
                return false;
            (_values ??= new Dictionary<string, float>())[name] = value;
            return true;
        }

        // An exposed parameter never set reads 0.
        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            if (System.Array.IndexOf(_exposedParameters, name) < 0)
                return false;
            if (_values != null && _values.TryGetValue(name, out float stored))
                value = stored;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer _audioMixer;
    }
}

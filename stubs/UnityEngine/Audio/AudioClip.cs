// Stand-in for UnityEngine.AudioClip (engine): a sound asset known only by its length.
// Serialized field: "_length" (seconds), e.g. {"type": "AudioClip", "fields": {"_length": 3}}.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float _length;

        public float length => _length;
    }
}

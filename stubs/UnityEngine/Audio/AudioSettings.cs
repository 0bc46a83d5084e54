// Stand-in for UnityEngine.AudioSettings (engine): the DSP clock, which runs on unscaled time.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class AudioSettings
    {
        private static readonly List<AudioSource> _temporary = new List<AudioSource>();

        public static double dspTime { get; private set; }

        // Sources of PlayClipAtPoint; their objects are destroyed once the clip has ended.
        internal static void AddTemporary(AudioSource source) => _temporary.Add(source);

        [ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.EarlyUpdate += Advance;
            EngineLoop.Resetting += () =>
            {
                dspTime = 0;
                _temporary.Clear();
            };
        }

        private static void Advance()
        {
            dspTime += Time.unscaledDeltaTime;
            for (int i = _temporary.Count - 1; i >= 0; i--)
            {
                var source = _temporary[i];
                if (source != null && source.isPlaying)
                    continue;
                _temporary.RemoveAt(i);
                if (source != null)
                    Object.Destroy(source.gameObject);
            }
        }
    }
}

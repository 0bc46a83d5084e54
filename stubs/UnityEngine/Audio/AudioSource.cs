// Stand-in for UnityEngine.AudioSource (engine): plays clips for their length on the DSP clock, silently.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioMixerGroup outputAudioMixerGroup;

        [System.NonSerialized] private bool _playing;
        [System.NonSerialized] private double _clipEnd;
        [System.NonSerialized] private double _oneShotsEnd;

        // True from Play/PlayScheduled until the clip has run its length (forever with loop), or while a one-shot runs.
        public bool isPlaying => isActiveAndEnabled
            && ((_playing && (loop || AudioSettings.dspTime < _clipEnd)) || AudioSettings.dspTime < _oneShotsEnd);

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            if (clip == null || !isActiveAndEnabled)
                return;
            _playing = true;
            _clipEnd = System.Math.Max(time, AudioSettings.dspTime) + Duration(clip);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotsEnd = 0;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored and nothing is heard in this stub; the call only lengthens the
        /// time in which isPlaying reads true. Unity plays the clip once at the source's volume
        /// times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled)
                return;
            _oneShotsEnd = System.Math.Max(_oneShotsEnd, AudioSettings.dspTime + Duration(clip));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var gameObject = new GameObject("One shot audio");
            gameObject.transform.position = position;
            var source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            AudioSettings.AddTemporary(source);
        }

        private double Duration(AudioClip played) => played.length / System.Math.Max(System.Math.Abs(pitch), 0.01f);

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
                Play();
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}

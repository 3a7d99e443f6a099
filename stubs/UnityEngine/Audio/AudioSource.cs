// Stand-in for the Unity engine: AudioClip and AudioSource. A source holds its settings and plays nothing; it is playing
// from Play (with a clip) until Stop.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] float m_DopplerLevel = 1f;
        [SerializeField] float m_MaxDistance = 500f;
        [SerializeField] AudioRolloffMode m_RolloffMode;
        bool playing;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }

        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }

        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }

        public bool isPlaying { get { return playing; } }

        /// <summary>
        /// isPlaying stays true even for a clip that does not loop. Unity sets it back to false
        /// once such a clip has played to its end.
        /// </summary>
        public void Play() { playing = m_Clip != null; }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

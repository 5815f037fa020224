// Stand-in for the Unity engine's audio, animator and video player (UnityEngine, UnityEngine.Video), written for this project's build; not the engine.
// No sound device or decoder: the components keep the state and settings set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13,
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        // The loaded file's bytes, undecoded.
        public byte[] data { get; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_Loop;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_MaxDistance = 500f;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = Mathf.Max(0f, value); }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = Mathf.Max(m_MinDistance, value); }

        // Without a decoder the clip's length is unknown: a clip plays until stopped.
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            isPlaying = m_Clip != null;
        }

        public void Stop() => isPlaying = false;

        void OnDisable() => isPlaying = false;
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        // FNV-1a of the name: a stable id per parameter name.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }
    }
}

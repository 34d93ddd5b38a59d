// A plain stand-in for Unity 6's audio: sources keep their settings and print each sound they
// play, clips have a name and a length, mixers store the floats they are given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Host: a silent clip of the given length in seconds.
        /// </summary>
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    /// <summary>
    /// Plays nothing: each Play or PlayOneShot prints one "Sound:" line and counts as playing for
    /// the clip's length in real (unscaled) time, as Unity's audio does.
    /// </summary>
    public class AudioSource : Component
    {
        [NonSerialized] private float _playingUntil;

        /// <summary>
        /// Host: the clip this source played last.
        /// </summary>
        [NonSerialized] internal AudioClip played;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => Time.unscaledTime < _playingUntil;

        public void Play() => Sound(clip, true);

        public void PlayOneShot(AudioClip clip) => Sound(clip, false);

        private void Sound(AudioClip sound, bool restart)
        {
            if (sound == null) return;
            played = sound;
            float end = Time.unscaledTime + sound.length;
            _playingUntil = restart ? end : Math.Max(_playingUntil, end);
            Console.WriteLine($"Sound: {sound.name} at {(Vector2)transform.position}, volume {volume:0.###}, pitch {pitch:0.###}");
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new();

        public bool SetFloat(string name, float value)
        {
            _floats[name] = value;
            return true;
        }

        /// <summary>
        /// Host: the value last set for the parameter (0 when never set).
        /// </summary>
        internal float GetFloat(string name) => _floats.GetValueOrDefault(name);
    }

    public class AudioMixerGroup : Object
    {
    }
}

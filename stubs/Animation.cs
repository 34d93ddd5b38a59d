// A plain stand-in for Unity 6's Animator: named layers playing clips by state name, parameters, clips
// bound to bools on the base layer, and animation events that call methods by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    /// <summary>
    /// A clip of a length in seconds, looping or not, whose events call methods by name at clip times.
    /// </summary>
    public class AnimationClip : Object
    {
        internal readonly float length;
        internal readonly bool loop;
        internal readonly (float time, string method)[] events;

        /// <summary>Host: a clip with its events.</summary>
        internal AnimationClip(string name, float length, bool loop, params (float time, string method)[] events)
        {
            this.name = name;
            this.length = length;
            this.loop = loop;
            this.events = events;
        }
    }

    /// <summary>
    /// Plays one clip per layer; each frame its normalizedTime grows and the events it passes fire.
    /// </summary>
    public partial class Animator : Behaviour
    {
        private string[] _layers = Array.Empty<string>();
        private AnimationClip[] _clips = Array.Empty<AnimationClip>();
        private List<(string parameter, AnimationClip clip)> _bound = new();
        [NonSerialized] private Dictionary<int, (AnimationClip clip, float time)> _playing = new();
        [NonSerialized] private Dictionary<string, bool> _bools = new();
        [NonSerialized] private Dictionary<string, float> _numbers = new();
        [NonSerialized] internal HashSet<string> triggers = new();
        [NonSerialized] internal Dictionary<int, float> layerWeights = new();

        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>Host: the controller's layer names and clips (the states, named like their clips).</summary>
        internal void Setup(string[] layers, params AnimationClip[] clips)
        {
            _layers = layers;
            _clips = clips;
        }

        /// <summary>Host: plays the clip on the base layer, from 0, while the bool parameter is true.</summary>
        internal void Bind(string boolName, AnimationClip clip) => _bound.Add((boolName, clip));

        /// <summary>Host: the bool parameters, for display.</summary>
        internal IReadOnlyDictionary<string, bool> Bools => _bools;

        /// <summary>Host: the clip playing on a layer, or null.</summary>
        internal AnimationClip CurrentClip(int layer) => _playing.TryGetValue(layer, out var p) ? p.clip : null;

        /// <summary>Host: sets an int parameter.</summary>
        internal void SetInteger(string name, int value) => _numbers[name] = value;

        /// <summary>Host: sets a float parameter.</summary>
        internal void SetFloat(string name, float value) => _numbers[name] = value;

        public bool GetBool(string name) => _bools.TryGetValue(name, out var v) && v;

        public int GetInteger(string name) => (int)GetFloat(name);

        public float GetFloat(string name) => _numbers.TryGetValue(name, out var v) ? v : 0f;

        public void SetTrigger(string name) => triggers.Add(name);

        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            _bools[name] = value;
            if (was == value) return;
            foreach (var (parameter, clip) in _bound.Where(b => b.parameter == name))
            {
                if (value) _playing[0] = (clip, 0f);
                else if (CurrentClip(0) == clip) _playing.Remove(0);
            }
        }

        public int GetLayerIndex(string layerName) => Array.IndexOf(_layers, layerName);

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            var clip = _clips.FirstOrDefault(c => c.name == stateName);
            if (clip != null) _playing[layer] = (clip, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new() { normalizedTime = _playing.TryGetValue(layerIndex, out var p) ? p.time : 0f };

        /// <summary>
        /// Advances every enabled Animator; an event fires when its time lies in [previous, new) of a
        /// pass. A looping clip wraps to [0, 1); a non-looping one grows past 1 and fires nothing more.
        /// </summary>
        static partial void StepAll()
        {
            foreach (var a in Engine.Live<Animator>().Where(a => a.enabled).ToList())
            {
                float dt = a.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                foreach (var (layer, (clip, from)) in a._playing.ToList())
                {
                    float to = from + dt / clip.length;
                    a._playing[layer] = (clip, clip.loop ? to % 1f : to);
                    foreach (var (time, method) in clip.events)
                        for (float n = time / clip.length; n < to; n++)
                        {
                            if (n >= from) Engine.Send(a.gameObject, method);
                            if (!clip.loop) break;
                        }
                }
            }
        }
    }
}

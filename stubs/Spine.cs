// A plain stand-in for the Spine runtime for Unity: a SkeletonAnimation whose AnimationState plays
// named animations on tracks, with queued entries, keyed events and completion callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        internal readonly float duration;
        internal readonly (string name, int value, float time)[] events;

        /// <summary>Host: an animation of a duration in seconds with its keyed events.</summary>
        internal Animation(string name, float duration, params (string name, int value, float time)[] events)
        {
            Name = name;
            this.duration = duration;
            this.events = events;
        }

        public string Name { get; }
    }

    public class EventData
    {
        internal EventData(string name) => Name = name;

        public string Name { get; }
    }

    public class Event
    {
        internal Event(EventData data, int value)
        {
            Data = data;
            Int = value;
        }

        public EventData Data { get; }

        public int Int { get; }
    }

    public class Skeleton
    {
        public float ScaleX { get; internal set; } = 1f;

        public float ScaleY { get; internal set; } = 1f;
    }

    /// <summary>
    /// An animation on a track; a queued one starts delay seconds after the previous entry's start, or
    /// at its end plus delay when delay &lt;= 0.
    /// </summary>
    public class TrackEntry
    {
        internal readonly bool loop;
        internal readonly float delay;
        internal float time;

        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            Animation = animation;
            this.loop = loop;
            this.delay = delay;
        }

        public Animation Animation { get; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        private static readonly Animation Empty = new("<empty>", 0f);
        private readonly Animation[] _animations;
        private readonly Dictionary<int, List<TrackEntry>> _tracks = new();

        internal AnimationState(Animation[] animations) => _animations = animations;

        public event TrackEntryDelegate Complete;

        public event TrackEntryEventDelegate Event;

        /// <summary>Host: the current animation name of each track.</summary>
        internal Dictionary<int, string> Playing => _tracks.ToDictionary(t => t.Key, t => t.Value[0].Animation.Name);

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(_animations.First(a => a.Name == animationName), loop, 0f);
            _tracks[trackIndex] = new List<TrackEntry> { entry };
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) =>
            Add(trackIndex, new TrackEntry(_animations.First(a => a.Name == animationName), loop, delay));

        /// <summary>
        /// Queues an entry that empties the track when it starts.
        /// </summary>
        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay) =>
            Add(trackIndex, new TrackEntry(Empty, false, delay));

        public void ClearTracks() => _tracks.Clear();

        private TrackEntry Add(int trackIndex, TrackEntry entry)
        {
            if (!_tracks.TryGetValue(trackIndex, out var list)) _tracks[trackIndex] = list = new List<TrackEntry>();
            list.Add(entry);
            return entry;
        }

        /// <summary>
        /// Advances each track's current entry: events, then Complete, fire at the times it passes
        /// (every loop); then the next queued entry starts if it is due.
        /// </summary>
        internal void Update(float deltaTime)
        {
            foreach (var (index, list) in _tracks.ToList())
            {
                var entry = list[0];
                float from = entry.time, to = entry.time += deltaTime, d = entry.Animation.duration;
                foreach (var (name, value, time) in entry.Animation.events)
                    Pass(entry, time, from, to, () => Event?.Invoke(entry, new Event(new EventData(name), value)));
                Pass(entry, d, from, to, () => Complete?.Invoke(entry));
                if (!_tracks.TryGetValue(index, out var now) || now != list || list.Count < 2) continue;
                var next = list[1];
                if (entry.time <= (next.delay > 0f ? next.delay : d + next.delay)) continue;
                list.RemoveAt(0);
                if (next.Animation == Empty) _tracks.Remove(index);
            }
        }

        private static void Pass(TrackEntry entry, float time, float from, float to, Action fire)
        {
            for (; time < to; time += entry.Animation.duration)
            {
                if (time >= from) fire();
                if (!entry.loop) break;
            }
        }
    }
}

namespace Spine.Unity
{
    /// <summary>
    /// Plays its AnimationState in its Update, in scaled time.
    /// </summary>
    public class SkeletonAnimation : Component
    {
        private Animation[] _animations = Array.Empty<Animation>();
        [NonSerialized] private AnimationState _state;

        public AnimationState AnimationState => _state ??= new AnimationState(_animations);

        public Skeleton Skeleton { get; } = new();

        /// <summary>Host: the skeleton's animations.</summary>
        internal void Setup(params Animation[] animations)
        {
            _animations = animations;
            _state = new AnimationState(animations);
        }

        private void Update() => AnimationState.Update(Time.deltaTime);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : Attribute
    {
        public SpineAnimation(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineEvent : Attribute
    {
        public SpineEvent(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false,
            bool audioOnly = false)
        {
        }
    }
}

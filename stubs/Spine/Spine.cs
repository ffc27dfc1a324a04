// Stand-in for the Spine runtime (Spine, Spine.Unity): animation state with its callbacks, skeleton
// slots and attachments, and the Unity components. Nothing is drawn; the skeleton data (animation
// names, durations, event keys, slots and their attachments) is handed in by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine {
    public class EventData {
        public string Name;
        public int Int;
        public float Float;
        public string String;
    }

    public class Event {
        public EventData Data;
    }

    public class Animation {
        public string Name;
        public float Duration;
        /// <summary>Event keys: the time in the animation and the event.</summary>
        public List<(float time, EventData data)> events = new List<(float, EventData)>();
    }

    public class SkeletonData {
        public List<Animation> animations = new List<Animation>();
        /// <summary>Slot names with the attachments each may show; the first is shown at setup.</summary>
        public Dictionary<string, string[]> slots = new Dictionary<string, string[]>();
    }

    public class TrackEntry {
        public Animation Animation;
        public int TrackIndex;
        public bool Loop;
        public float Delay;
        internal float time;
        internal TrackEntry next;
        public override string ToString() { return Animation.Name; }
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);
    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    public class AnimationState {
        readonly SkeletonData data;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public event TrackEntryDelegate Start, End, Complete;
        public event TrackEntryEventDelegate Event;

        public AnimationState(SkeletonData data) { this.data = data; }

        TrackEntry entry(int track, string name, bool loop) {
            var animation = data.animations.FirstOrDefault(a => a.Name == name) ?? throw new ArgumentException("Animation not found: " + name);
            return new TrackEntry { Animation = animation, TrackIndex = track, Loop = loop };
        }

        public TrackEntry GetCurrent(int track) { return tracks.TryGetValue(track, out var current) ? current : null; }

        /// <summary>Replaces the current entry and clears the queue: End for the old one, then Start.</summary>
        public TrackEntry SetAnimation(int track, string name, bool loop) {
            var next = entry(track, name, loop);
            var old = GetCurrent(track);
            tracks[track] = next;
            if (old != null) End?.Invoke(old);
            Start?.Invoke(next);
            return next;
        }

        /// <summary>Queues behind the last entry, starting delay seconds after that one starts; a delay
        /// of 0 or less counts from its end.</summary>
        public TrackEntry AddAnimation(int track, string name, bool loop, float delay) {
            var last = GetCurrent(track);
            if (last == null) return SetAnimation(track, name, loop);
            var next = entry(track, name, loop);
            while (last.next != null) last = last.next;
            next.Delay = delay <= 0 ? delay + last.Animation.Duration : delay;
            last.next = next;
            return next;
        }

        /// <summary>Advances every track: event keys passed, Complete at each end of the animation,
        /// then the queued entry takes over.</summary>
        public void Update(float delta) {
            foreach (var track in tracks.Keys.ToArray()) {
                var current = tracks[track];
                float from = current.time, to = current.time + delta, duration = current.Animation.Duration;
                current.time = to;
                for (int loop = (int)(from / duration); loop <= (int)(to / duration) && (current.Loop || loop == 0); loop++) {
                    foreach (var key in current.Animation.events) {
                        float at = loop * duration + key.time;
                        if (at > from && at <= to) Event?.Invoke(current, new Event { Data = key.data });
                    }
                    if (loop < (int)(to / duration)) Complete?.Invoke(current);
                }
                var queued = current.next;
                if (queued != null && GetCurrent(track) == current && current.time >= queued.Delay) {
                    queued.time = current.time - queued.Delay;
                    tracks[track] = queued;
                    End?.Invoke(current);
                    Start?.Invoke(queued);
                }
            }
        }
    }

    public class Slot {
        public string Name;
        public float r = 1, g = 1, b = 1, a = 1;
        /// <summary>The attachment shown, null when cleared.</summary>
        public string Attachment;
        internal string[] attachments;
    }

    public class Skeleton {
        public List<Slot> slots;

        public Skeleton(SkeletonData data) {
            slots = data.slots.Select(s => new Slot { Name = s.Key, attachments = s.Value, Attachment = s.Value.FirstOrDefault() }).ToList();
        }

        public Slot FindSlot(string slotName) { return slots.FirstOrDefault(s => s.Name == slotName); }

        public void SetAttachment(string slotName, string attachmentName) {
            var slot = FindSlot(slotName) ?? throw new ArgumentException("Slot not found: " + slotName);
            if (attachmentName != null && !slot.attachments.Contains(attachmentName)) throw new ArgumentException("Attachment not found: " + attachmentName + ", for slot: " + slotName);
            slot.Attachment = attachmentName;
        }
    }
}

namespace Spine.Unity {
    public class SpineAnimation : Attribute { }
    public class SpineSlot : Attribute { }

    public static class SkeletonExtensions {
        public static void SetColor(this Slot slot, Color color) {
            slot.r = color.r; slot.g = color.g; slot.b = color.b; slot.a = color.a;
        }
    }

    /// <summary>Builds its state and skeleton from the host's data on Awake and advances the state
    /// each frame.</summary>
    public class SkeletonAnimation : MonoBehaviour {
        public SkeletonData skeletonData;
        public AnimationState state;
        public Skeleton skeleton;
        public bool valid;

        void Awake() {
            if (skeletonData == null) return;
            state = new AnimationState(skeletonData);
            skeleton = new Skeleton(skeletonData);
            valid = true;
        }

        void Update() {
            if (valid) state.Update(Time.deltaTime);
        }
    }

    public class SkeletonUtilityBone : MonoBehaviour {
        public enum Mode { Follow, Override }
        public Mode mode;
        public bool position, zPosition, rotation, scale;
        public float overrideAlpha = 1;
    }
}

// Stand-in for the Spine runtime (namespace Spine): skeleton data, skeleton and an AnimationState that plays named
// animations over time. A blank skeleton holds every animation it is asked for, each 1 second long, with no events.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			if (Count == Items.Length) Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}
	}

	public class Animation
	{
		public string name;
		public float duration;
		/// <summary>The game's own field: the skill whose motion this is, read back by its Spine event handlers.</summary>
		public object m_skill;

		public Animation(string name, float duration) { this.name = name; this.duration = duration; }
		public string Name { get { return name; } }
	}

	public class EventData
	{
		public EventData(string name) { Name = name; }
		public string Name { get; private set; }
	}

	public class Event
	{
		public Event(EventData data) { Data = data; }
		public EventData Data { get; private set; }
		public int Int;
		public float Float;
		public string String;
	}

	public class SkeletonData
	{
		public const float BlankDuration = 1f;
		public string name;
		readonly ExposedList<Animation> m_animations = new ExposedList<Animation>();

		public ExposedList<Animation> Animations { get { return m_animations; } }

		/// <summary>A blank skeleton has every animation: one asked for the first time is made, BlankDuration long.</summary>
		public Animation FindAnimation(string animationName)
		{
			if (animationName == null) return null;
			for (int i = 0; i < m_animations.Count; i++)
				if (m_animations.Items[i].name == animationName) return m_animations.Items[i];
			Animation a = new Animation(animationName, BlankDuration);
			m_animations.Add(a);
			return a;
		}
	}

	public class Bone
	{
		public float WorldX, WorldY;
	}

	public class Skeleton
	{
		public Skeleton(SkeletonData data) { Data = data; }
		public SkeletonData Data { get; private set; }
		public float R = 1, G = 1, B = 1, A = 1;

		/// <summary>A blank skeleton has no bones or slots to reset; the skeleton colour is kept, as in Spine.</summary>
		public void SetToSetupPose() { }
		public void SetSlotsToSetupPose() { }
		public void SetColor(UnityEngine.Color c) { R = c.r; G = c.g; B = c.b; A = c.a; }
		/// <summary>A blank skeleton has no bones.</summary>
		public Bone FindBone(string boneName) { return null; }
	}

	public class TrackEntry
	{
		public Animation animation;
		public Animation Animation { get { return animation; } }
		public bool Loop;
		public float TrackTime;
		/// <summary>Track time of the previous entry at which this queued entry starts.</summary>
		public float Delay;
		internal TrackEntry next;
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;

		readonly SkeletonData m_data;
		readonly List<TrackEntry> m_tracks = new List<TrackEntry>();
		public AnimationState(SkeletonData data) { m_data = data; }

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
		}

		/// <summary>Replaces the track's animation at once (End for the old entry, Start for the new) and drops its queue.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry e = NewEntry(animationName, loop);
			SetCurrent(trackIndex, e);
			return e;
		}

		/// <summary>Queues an animation after the track's last one; delay &lt;= 0 means when that one ends (plus delay).</summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null) return SetAnimation(trackIndex, animationName, loop);
			while (last.next != null) last = last.next;
			TrackEntry e = NewEntry(animationName, loop);
			if (delay <= 0)
			{
				float d = last.animation.duration;
				delay = d > 0 ? delay + d * (1 + (int)(last.TrackTime / d)) : 0;
				if (delay < 0) delay = 0;
			}
			e.Delay = delay;
			last.next = e;
			return e;
		}

		public void ClearTrack(int trackIndex)
		{
			SetCurrent(trackIndex, null);
		}

		/// <summary>Advances every track by delta seconds, raising Complete at each loop end.</summary>
		public void Update(float delta)
		{
			for (int i = 0; i < m_tracks.Count; i++)
			{
				TrackEntry e = m_tracks[i];
				if (e == null) continue;
				float last = e.TrackTime;
				e.TrackTime += delta;
				float d = e.animation.duration;
				if (d > 0 && e.TrackTime >= d && (e.Loop ? (int)(e.TrackTime / d) > (int)(last / d) : last < d))
				{
					if (Complete != null) Complete(e);
				}
				// Start queued entries whose time has come; handlers above may have replaced the track.
				while (m_tracks[i] == e && e.next != null && e.TrackTime >= e.next.Delay)
				{
					TrackEntry n = e.next;
					float over = e.TrackTime - n.Delay;
					SetCurrent(i, n);
					n.TrackTime = over;
					e = n;
				}
			}
		}

		TrackEntry NewEntry(string animationName, bool loop)
		{
			Animation a = m_data.FindAnimation(animationName);
			if (a == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return new TrackEntry { animation = a, Loop = loop };
		}

		void SetCurrent(int index, TrackEntry e)
		{
			while (m_tracks.Count <= index) m_tracks.Add(null);
			TrackEntry old = m_tracks[index];
			m_tracks[index] = e;
			if (old != null && old != e)
			{
				if (End != null) End(old);
			}
			if (e != null)
			{
				if (Start != null) Start(e);
			}
		}
	}
}

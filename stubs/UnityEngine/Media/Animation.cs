// Stand-in for Unity's animation types: Animator with AnimatorStateInfo, RuntimeAnimatorController, Avatar (made by
// AvatarBuilder), the legacy Animation, AnimationClip and AnimationEvent. No poses are computed. An
// Animator keeps its parameters and, per layer, the state it was sent to by Play/CrossFade; state time runs at
// speed / state length (the length of the controller's clip of that name, else 1 s), a cross-fade lasts its
// duration, and triggers are used up by the Animator's update in the frame they were set. As in Unity, an Animator
// without a controller, or not active and enabled, ignores parameter writes and reads defaults, and disabling it
// resets its parameters and states.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Stand-in: set directly, since no curves are kept to measure it from.
		public float length { get; set; }
	}

	public sealed class AnimationEvent
	{
		public int intParameter { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		// Stand-in: the clips are set directly; Unity builds them into the controller asset.
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class Avatar : Object
	{
		Avatar() { }
		public bool isValid { get; private set; }
		internal static Avatar Build(GameObject go) { return new Avatar { isValid = go != null, name = go != null ? go.name : "" }; }
	}

	public static class AvatarBuilder
	{
		public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName) { return Avatar.Build(go); }
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath, m_Name, m_Tag;
		internal float m_NormalizedTime, m_Length;

		public int fullPathHash { get { return m_FullPath; } }
		public float normalizedTime { get { return m_NormalizedTime; } }

		// Stand-in states carry no tag, so only the empty tag matches.
		public bool IsTag(string tag) { return Animator.Hash(tag) == m_Tag; }
	}

	public class Animator : Behaviour
	{
		class Layer
		{
			public AnimatorStateInfo current, next;
			public bool inTransition;
			public float fadeSeconds, fadeElapsed;
		}

		[NonSerialized] Dictionary<string, float> m_values = new Dictionary<string, float>();
		[NonSerialized] HashSet<string> m_triggers = new HashSet<string>();
		[NonSerialized] List<Layer> m_layers = new List<Layer>();

		[field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		[field: SerializeField] public Avatar avatar { get; set; }
		[field: SerializeField] public float speed { get; set; } = 1f;
		[field: SerializeField] public bool applyRootMotion { get; set; }
		public bool logWarnings { get; set; } = true;

		bool Ready { get { return runtimeAnimatorController != null && isActiveAndEnabled; } }

		public int layerCount { get { return Ready ? Math.Max(1, m_layers.Count) : 0; } }

		public void SetBool(string name, bool value) { Set(name, value ? 1f : 0f); }
		public bool GetBool(string name) { return Ready && (m_triggers.Contains(name) || Get(name) != 0f); }
		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) { return Ready ? Get(name) : 0f; }
		public void SetInteger(string name, int value) { Set(name, value); }
		public int GetInteger(string name) { return Ready ? (int)Get(name) : 0; }
		public void SetTrigger(string name) { if (Ready) m_triggers.Add(name); }
		public void ResetTrigger(string name) { if (Ready) m_triggers.Remove(name); }

		public bool IsInTransition(int layerIndex) { return Ready && LayerAt(layerIndex, false) is Layer l && l.inTransition; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var l = Ready ? LayerAt(layerIndex, false) : null;
			return l != null ? l.current : default(AnimatorStateInfo);
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			var l = Ready ? LayerAt(layerIndex, false) : null;
			return l != null && l.inTransition ? l.next : default(AnimatorStateInfo);
		}

		// Jumps to the state with that hash (its own or its full path hash); layer -1 means the first layer.
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (!Ready) return;
			var l = LayerAt(layer, true);
			int index = m_layers.IndexOf(l);
			string name;
			var state = m_names.TryGetValue(stateNameHash, out name) ? MakeState(index, name) : new AnimatorStateInfo { m_FullPath = stateNameHash, m_Name = stateNameHash, m_Length = 1f };
			state.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			l.current = state;
			l.inTransition = false;
		}

		// Fades from the layer's state to the named one over a duration given in lengths of the current state.
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			if (!Ready) return;
			var l = LayerAt(layer, true);
			var state = MakeState(m_layers.IndexOf(l), stateName);
			state.m_NormalizedTime = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
			float seconds = normalizedTransitionDuration * (l.current.m_Length > 0f ? l.current.m_Length : 1f);
			if (seconds <= 0f || l.current.m_FullPath == 0)
			{
				l.current = state;
				l.inTransition = false;
				return;
			}
			l.next = state;
			l.inTransition = true;
			l.fadeSeconds = seconds;
			l.fadeElapsed = 0f;
		}

		// Names seen by CrossFade, by their hashes, so Play can find them again.
		readonly Dictionary<int, string> m_names = new Dictionary<int, string>();

		AnimatorStateInfo MakeState(int layer, string name)
		{
			var state = new AnimatorStateInfo
			{
				m_Name = Hash(name),
				m_FullPath = Hash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + name),
				m_Length = 1f,
			};
			m_names[state.m_Name] = name;
			m_names[state.m_FullPath] = name;
			if (runtimeAnimatorController != null && runtimeAnimatorController.animationClips != null)
				foreach (var clip in runtimeAnimatorController.animationClips)
					if (clip != null && clip.name == name && clip.length > 0f) state.m_Length = clip.length;
			return state;
		}

		Layer LayerAt(int index, bool create)
		{
			if (index < 0) index = 0;
			if (index >= m_layers.Count)
			{
				if (!create) return null;
				while (m_layers.Count <= index) m_layers.Add(new Layer());
			}
			return m_layers[index];
		}

		void Set(string name, float value)
		{
			if (!Ready) return;
			m_values[name] = value;
		}

		float Get(string name) { float v; return m_values.TryGetValue(name, out v) ? v : 0f; }

		// Same idea as Animator.StringToHash: a stable 32-bit hash of the name, 0 for an empty one.
		internal static int Hash(string s)
		{
			if (string.IsNullOrEmpty(s)) return 0;
			uint h = 2166136261;
			foreach (char c in s) { h ^= c; h *= 16777619; }
			return (int)h;
		}

		void ResetState()
		{
			m_values = new Dictionary<string, float>();
			m_triggers = new HashSet<string>();
			m_layers = new List<Layer>();
		}

		internal override void EngineAwake() { ResetState(); }
		internal override void EngineOnDisable() { ResetState(); }

		internal override void EngineUpdate(float dt)
		{
			m_triggers.Clear();
			if (runtimeAnimatorController == null) return;
			float step = dt * speed;
			foreach (var l in m_layers)
			{
				if (l.current.m_FullPath != 0) l.current.m_NormalizedTime += step / l.current.m_Length;
				if (!l.inTransition) continue;
				l.next.m_NormalizedTime += step / l.next.m_Length;
				l.fadeElapsed += step;
				if (l.fadeElapsed < l.fadeSeconds) continue;
				l.current = l.next;
				l.next = default(AnimatorStateInfo);
				l.inTransition = false;
			}
		}
	}

	// Legacy animation: plays its clip once for the clip's length.
	public sealed class Animation : Behaviour
	{
		[NonSerialized] float m_time;

		[field: SerializeField] public AnimationClip clip { get; set; }
		[field: NonSerialized] public bool isPlaying { get; private set; }

		public bool Play()
		{
			if (clip == null || !isActiveAndEnabled) return false;
			m_time = 0f;
			isPlaying = true;
			return true;
		}

		internal override void EngineOnDisable() { isPlaying = false; }

		internal override void EngineUpdate(float dt)
		{
			if (!isPlaying) return;
			m_time += dt;
			if (clip == null || m_time >= clip.length) isPlaying = false;
		}
	}
}

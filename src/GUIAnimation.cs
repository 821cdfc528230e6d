using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tween runner for GUI objects: moves, scales, shakes and spins its own transform over time.
/// The tweens run in Update on unscaled time, so the GUI keeps animating while the game is paused.
/// Starting an animation stops the running and queued ones of its category where they are;
/// queued animations start once nothing of their category is running.
/// GUI space is the 1280x720 reference screen with its origin at the screen centre.
/// (The enums GUIAnimSide, GUIAppearAnimation and TouchFlag are in Enums.cs.)
/// </summary>
public class GUIAnimation : MonoBehaviour
{
	public enum AnimationCategory
	{
		Translation,
		Scaling,
		Rotation
	}

	public enum AnimationTypes
	{
		Translation,
		ShakeTranslation,
		Scaling,
		BumpScaling,
		Spin
	}

	/// <summary>
	/// Width and height of the GUI reference screen.
	/// </summary>
	static readonly Vector2 ScreenSize = new Vector2(1280f, 720f);

	/// <summary>
	/// How far a shake swings to each side at its start, in GUI units.
	/// </summary>
	const float ShakeDistance = 10f;

	/// <summary>
	/// A running or queued tween. Callers keep it to wait for its end.
	/// </summary>
	public abstract class BaseAnimation
	{
		internal readonly AnimationTypes type;
		internal readonly AnimationCategory category;
		internal readonly float duration;
		internal GUIAnimation owner;
		internal float time;
		internal bool finished;

		internal BaseAnimation(AnimationTypes type, AnimationCategory category, float duration)
		{
			this.type = type;
			this.category = category;
			this.duration = duration;
		}

		/// <summary>
		/// Reads the starting state from the transform when the animation starts.
		/// </summary>
		internal virtual void Begin()
		{
		}

		/// <summary>
		/// Sets the transform for progress t, 0 at the start and 1 at the end.
		/// </summary>
		internal abstract void Apply(float t);

		/// <summary>
		/// Called when another animation takes over before this one ends.
		/// </summary>
		internal virtual void Stop()
		{
		}

		/// <summary>
		/// Coroutine that ends once the animation has finished or was stopped.
		/// </summary>
		public IEnumerator WaitUntilFinished()
		{
			while (!finished)
			{
				yield return null;
			}
		}
	}

	class ScaleAnimation : BaseAnimation
	{
		bool fromCurrent;
		Vector3 from;
		Vector3 to;
		bool keepCollision;

		public ScaleAnimation(bool fromCurrent, Vector3 from, Vector3 to, float duration, bool keepCollision)
			: base(AnimationTypes.Scaling, AnimationCategory.Scaling, duration)
		{
			this.fromCurrent = fromCurrent;
			this.from = from;
			this.to = to;
			this.keepCollision = keepCollision;
		}

		internal override void Begin()
		{
			if (fromCurrent)
			{
				from = owner.transform.localScale;
			}
		}

		internal override void Apply(float t)
		{
			owner.SetScale(Vector3.Lerp(from, to, t), keepCollision);
		}
	}

	/// <summary>
	/// Grows by the given fraction and back, along half a sine wave.
	/// </summary>
	class BumpAnimation : BaseAnimation
	{
		float amount;
		bool keepCollision;
		Vector3 baseScale;

		public BumpAnimation(float amount, float duration, bool keepCollision)
			: base(AnimationTypes.BumpScaling, AnimationCategory.Scaling, duration)
		{
			this.amount = amount;
			this.keepCollision = keepCollision;
		}

		internal override void Begin()
		{
			baseScale = owner.transform.localScale;
		}

		internal override void Apply(float t)
		{
			float factor = t >= 1f ? 1f : 1f + amount * Mathf.Sin(Mathf.PI * t);
			owner.SetScale(baseScale * factor, keepCollision);
		}
	}

	/// <summary>
	/// Follows the points with equal time for each segment, so the spacing of the points sets the
	/// speed; smooth runs a curve through them instead of straight lines.
	/// </summary>
	class TranslationAnimation : BaseAnimation
	{
		Vector3[] path;
		bool local;
		bool smooth;

		public TranslationAnimation(Vector3[] path, float duration, bool local, bool smooth)
			: base(AnimationTypes.Translation, AnimationCategory.Translation, duration)
		{
			this.path = path;
			this.local = local;
			this.smooth = smooth;
		}

		internal override void Apply(float t)
		{
			if (path == null || path.Length == 0)
			{
				return;
			}

			Vector3 point;
			int segments = path.Length - 1;
			if (segments == 0 || t >= 1f)
			{
				point = path[segments];
			}
			else
			{
				float f = Mathf.Clamp01(t) * segments;
				int i = Mathf.Min(Mathf.FloorToInt(f), segments - 1);
				float u = f - i;
				if (smooth)
				{
					Vector3 p0 = path[Mathf.Max(i - 1, 0)];
					Vector3 p3 = path[Mathf.Min(i + 2, segments)];
					point = CatmullRom(p0, path[i], path[i + 1], p3, u);
				}
				else
				{
					point = Vector3.Lerp(path[i], path[i + 1], u);
				}
			}

			if (local)
			{
				owner.transform.localPosition = point;
			}
			else
			{
				owner.transform.position = point;
			}
		}

		static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
		{
			float u2 = u * u;
			float u3 = u2 * u;
			return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}
	}

	/// <summary>
	/// Swings sideways count times with a fading swing and ends where it began.
	/// </summary>
	class ShakeAnimation : BaseAnimation
	{
		int count;
		Vector3 origin;

		public ShakeAnimation(int count, float duration)
			: base(AnimationTypes.ShakeTranslation, AnimationCategory.Translation, duration)
		{
			this.count = count;
		}

		internal override void Begin()
		{
			origin = owner.transform.localPosition;
		}

		internal override void Apply(float t)
		{
			float offset = t >= 1f ? 0f : ShakeDistance * (1f - t) * Mathf.Sin(2f * Mathf.PI * count * t);
			owner.transform.localPosition = origin + new Vector3(offset, 0f, 0f);
		}

		internal override void Stop()
		{
			owner.transform.localPosition = origin;
		}
	}

	/// <summary>
	/// Whole turns about the screen axis, ending at the starting rotation. It slows down into
	/// place, or with accelerate speeds up as it leaves; reverse turns the other way.
	/// </summary>
	class SpinAnimation : BaseAnimation
	{
		int spins;
		bool reverse;
		bool accelerate;
		Quaternion startRotation;

		public SpinAnimation(int spins, float duration, bool reverse, bool accelerate)
			: base(AnimationTypes.Spin, AnimationCategory.Rotation, duration)
		{
			this.spins = spins;
			this.reverse = reverse;
			this.accelerate = accelerate;
		}

		internal override void Begin()
		{
			startRotation = owner.transform.localRotation;
		}

		internal override void Apply(float t)
		{
			if (t >= 1f)
			{
				owner.transform.localRotation = startRotation;
				return;
			}
			float eased = accelerate ? t * t : 1f - (1f - t) * (1f - t);
			float angle = 360f * spins * eased * (reverse ? -1f : 1f);
			owner.transform.localRotation = startRotation * Quaternion.Euler(0f, 0f, angle);
		}

		internal override void Stop()
		{
			owner.transform.localRotation = startRotation;
		}
	}

	List<BaseAnimation> running = new List<BaseAnimation>();
	List<BaseAnimation> queued = new List<BaseAnimation>();

	/// <summary>
	/// The box collider whose world size is held while keep-collision scaling runs, with its size
	/// and the object's scale from before that scaling began.
	/// </summary>
	BoxCollider keptCollider;
	Vector3 keptColliderSize;
	Vector3 keptColliderScale;

	#region Screen positions
	public static Vector2 GetScreenSize()
	{
		return ScreenSize;
	}

	/// <summary>
	/// The outward direction of a side: Left is (-1, 0), TopRight is (1, 1), Center is (0, 0).
	/// </summary>
	public static Vector2 GetSideOffset(GUIAnimSide side)
	{
		switch (side)
		{
		case GUIAnimSide.Left:
			return new Vector2(-1f, 0f);
		case GUIAnimSide.Right:
			return new Vector2(1f, 0f);
		case GUIAnimSide.Top:
			return new Vector2(0f, 1f);
		case GUIAnimSide.Bottom:
			return new Vector2(0f, -1f);
		case GUIAnimSide.TopLeft:
			return new Vector2(-1f, 1f);
		case GUIAnimSide.TopRight:
			return new Vector2(1f, 1f);
		case GUIAnimSide.BottomLeft:
			return new Vector2(-1f, -1f);
		case GUIAnimSide.BottomRight:
			return new Vector2(1f, -1f);
		default:
			return Vector2.zero;
		}
	}

	/// <summary>
	/// The GUI point on the middle of a screen edge, on a corner, or the centre; z is 0.
	/// </summary>
	public static Vector3 GetSidePosition(GUIAnimSide side)
	{
		Vector2 offset = GetSideOffset(side);
		return new Vector3(offset.x * ScreenSize.x * 0.5f, offset.y * ScreenSize.y * 0.5f, 0f);
	}

	/// <summary>
	/// Keyframes from one point to another that slow down on arrival.
	/// </summary>
	public static Vector3[] GetAnimPath(Vector3 from, Vector3 to)
	{
		return new Vector3[]
		{
			from,
			Vector3.Lerp(from, to, 0.6f),
			Vector3.Lerp(from, to, 0.9f),
			to
		};
	}

	/// <summary>
	/// Keyframes that speed up from a point until it is half a screen past the given side; the
	/// other axis and the depth are kept. Center leads to the screen centre.
	/// </summary>
	public static Vector3[] GetAnimPath(Vector3 from, GUIAnimSide toSide)
	{
		Vector2 offset = GetSideOffset(toSide);
		Vector3 sidePosition = GetSidePosition(toSide);
		Vector3 to = from;

		if (toSide == GUIAnimSide.Center)
		{
			to.x = sidePosition.x;
			to.y = sidePosition.y;
		}
		else
		{
			if (offset.x != 0f)
			{
				to.x = sidePosition.x + offset.x * ScreenSize.x * 0.5f;
			}
			if (offset.y != 0f)
			{
				to.y = sidePosition.y + offset.y * ScreenSize.y * 0.5f;
			}
		}

		return new Vector3[]
		{
			from,
			Vector3.Lerp(from, to, 0.1f),
			Vector3.Lerp(from, to, 0.4f),
			to
		};
	}
	#endregion

	#region Playing
	public BaseAnimation PlayScale(Vector3 from, Vector3 to, float duration)
	{
		return Play(new ScaleAnimation(false, from, to, duration, false));
	}

	/// <summary>
	/// Scales from the current scale to the target while the box collider keeps its size on
	/// screen, so a pressed button does not lose the finger.
	/// </summary>
	public BaseAnimation PlayScaleKeepCollision(Vector3 to, float duration)
	{
		return Play(new ScaleAnimation(true, Vector3.zero, to, duration, true));
	}

	/// <summary>
	/// Scales from the scale it has when it starts, after the scaling that runs or waits now.
	/// </summary>
	public BaseAnimation QueueScale(Vector3 to, float duration)
	{
		return Queue(new ScaleAnimation(true, Vector3.zero, to, duration, false));
	}

	/// <summary>
	/// A pulse that grows by scale (0.1 is 10 percent) and returns to the starting scale. The box
	/// collider keeps its size on screen unless keepCollision is false.
	/// </summary>
	public BaseAnimation PlayBump(float scale, float duration, bool keepCollision = true)
	{
		return Play(new BumpAnimation(scale, duration, keepCollision));
	}

	/// <summary>
	/// A bump that starts after the scaling that runs or waits now.
	/// </summary>
	public BaseAnimation QueueBump(float scale, float duration)
	{
		return Queue(new BumpAnimation(scale, duration, true));
	}

	/// <summary>
	/// Moves along the path, world positions or with local set local ones; smooth curves through
	/// the points.
	/// </summary>
	public BaseAnimation PlayTranslation(Vector3[] path, float duration, bool local = false, bool smooth = false)
	{
		return Play(new TranslationAnimation(path, duration, local, smooth));
	}

	public BaseAnimation PlayShake(int count, float duration)
	{
		return Play(new ShakeAnimation(count, duration));
	}

	/// <summary>
	/// Turns spins whole times and ends at the starting rotation. reverse turns the other way;
	/// accelerate speeds up instead of slowing down (for leaving the screen).
	/// </summary>
	public BaseAnimation PlaySpin(int spins, float duration, bool reverse = false, bool accelerate = false)
	{
		return Play(new SpinAnimation(spins, duration, reverse, accelerate));
	}

	/// <summary>
	/// Brings the running and queued animations of a category to their end at once.
	/// </summary>
	public void Finish(AnimationCategory category)
	{
		for (int i = 0; i < running.Count; i++)
		{
			BaseAnimation anim = running[i];
			if (anim.category == category)
			{
				anim.Apply(1f);
				anim.finished = true;
			}
		}
		running.RemoveAll(a => a.finished);

		for (int i = 0; i < queued.Count; i++)
		{
			BaseAnimation anim = queued[i];
			if (anim.category == category)
			{
				anim.Begin();
				anim.Apply(1f);
				anim.finished = true;
			}
		}
		queued.RemoveAll(a => a.finished);
	}

	public bool IsPlaying(AnimationTypes type)
	{
		return running.Exists(a => a.type == type);
	}

	public bool IsPlaying(AnimationCategory category)
	{
		return running.Exists(a => a.category == category);
	}

	BaseAnimation Play(BaseAnimation anim)
	{
		StopCategory(anim.category);
		StartAnimation(anim);
		return anim;
	}

	BaseAnimation Queue(BaseAnimation anim)
	{
		anim.owner = this;
		if (IsPlaying(anim.category) || queued.Exists(a => a.category == anim.category))
		{
			queued.Add(anim);
		}
		else
		{
			StartAnimation(anim);
		}
		return anim;
	}

	/// <summary>
	/// Stops the running animations of a category where they are and drops the queued ones.
	/// </summary>
	void StopCategory(AnimationCategory category)
	{
		for (int i = 0; i < running.Count; i++)
		{
			BaseAnimation anim = running[i];
			if (anim.category == category)
			{
				anim.Stop();
				anim.finished = true;
			}
		}
		running.RemoveAll(a => a.finished);

		for (int i = 0; i < queued.Count; i++)
		{
			if (queued[i].category == category)
			{
				queued[i].finished = true;
			}
		}
		queued.RemoveAll(a => a.finished);
	}

	/// <summary>
	/// Reads the start state and shows it at once, so the first frame already looks right; a
	/// duration of zero or less ends at once.
	/// </summary>
	void StartAnimation(BaseAnimation anim)
	{
		anim.owner = this;
		anim.time = 0f;
		anim.Begin();
		if (anim.duration <= 0f)
		{
			anim.Apply(1f);
			anim.finished = true;
			return;
		}
		anim.Apply(0f);
		running.Add(anim);
	}

	void Update()
	{
		float dt = Time.unscaledDeltaTime;

		for (int i = 0; i < running.Count; i++)
		{
			BaseAnimation anim = running[i];
			anim.time += dt;
			float t = Mathf.Clamp01(anim.time / anim.duration);
			anim.Apply(t);
			if (t >= 1f)
			{
				anim.finished = true;
			}
		}
		running.RemoveAll(a => a.finished);

		// Each category whose animations have ended takes the next one waiting for it.
		for (int i = 0; i < queued.Count; i++)
		{
			BaseAnimation anim = queued[i];
			if (!IsPlaying(anim.category))
			{
				queued.RemoveAt(i);
				i--;
				StartAnimation(anim);
			}
		}
	}

	/// <summary>
	/// A disabled object drops its animations, so none resumes on a later show. GUIObject puts
	/// the end state in place itself when it is disabled mid-animation.
	/// </summary>
	void OnDisable()
	{
		for (int i = 0; i < running.Count; i++)
		{
			running[i].finished = true;
		}
		for (int i = 0; i < queued.Count; i++)
		{
			queued[i].finished = true;
		}
		running.Clear();
		queued.Clear();
	}
	#endregion

	/// <summary>
	/// Sets the scale; with keepCollision the box collider is resized against it, so its size on
	/// screen stays what it was before that scaling began. Scaling without it hands the collider
	/// its own size back.
	/// </summary>
	void SetScale(Vector3 scale, bool keepCollision)
	{
		if (keepCollision)
		{
			if (keptCollider == null)
			{
				keptCollider = GetComponent<BoxCollider>();
				if (keptCollider != null)
				{
					keptColliderSize = keptCollider.size;
					keptColliderScale = transform.localScale;
				}
			}
			transform.localScale = scale;
			if (keptCollider != null)
			{
				keptCollider.size = new Vector3(
					KeepAxis(keptColliderSize.x, keptColliderScale.x, scale.x),
					KeepAxis(keptColliderSize.y, keptColliderScale.y, scale.y),
					KeepAxis(keptColliderSize.z, keptColliderScale.z, scale.z));
			}
		}
		else
		{
			transform.localScale = scale;
			if (keptCollider != null)
			{
				keptCollider.size = keptColliderSize;
				keptCollider = null;
			}
		}
	}

	/// <summary>
	/// The collider size on one axis that keeps size times scale; an axis scaled to zero keeps
	/// the collider's own size.
	/// </summary>
	static float KeepAxis(float size, float originalScale, float scale)
	{
		return scale == 0f ? size : size * originalScale / scale;
	}
}

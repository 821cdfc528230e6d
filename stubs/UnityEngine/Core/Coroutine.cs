// Stand-in for Unity's coroutine scheduler: Coroutine, YieldInstruction and the wait instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine, Async }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal string methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal Wait wait;
		int m_waitFrame;
		float m_waitUntil;
		Coroutine m_waitCoroutine;
		AsyncOperation m_waitAsync;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			root = routine;
			this.methodName = methodName;
			m_stack.Push(routine);
		}

		internal void Stop()
		{
			finished = true;
			if (owner != null) owner.m_coroutines.Remove(this);
		}

		// Whether the coroutine may go on in the given phase of the frame.
		internal bool Ready(Wait phase)
		{
			switch (wait)
			{
				case Wait.None: return true;
				case Wait.NextFrame: return phase == Wait.NextFrame && Time.frameCount > m_waitFrame;
				case Wait.Seconds: return phase == Wait.NextFrame && Time.frameCount > m_waitFrame && Time.time >= m_waitUntil;
				case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
				case Wait.Coroutine: return phase == Wait.NextFrame && m_waitCoroutine.finished;
				case Wait.Async: return phase == Wait.NextFrame && m_waitAsync.isDone;
			}
			return false;
		}

		internal void Step()
		{
			wait = Wait.None;
			while (!finished && m_stack.Count > 0)
			{
				var top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (finished) return;
				if (!moved) { m_stack.Pop(); continue; }
				object current = top.Current;
				m_waitFrame = Time.frameCount;
				if (current == null || current is int || current is float || current is bool) { wait = Wait.NextFrame; return; }
				if (current is WaitForSeconds ws) { wait = Wait.Seconds; m_waitUntil = Time.time + ws.seconds; return; }
				if (current is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return; }
				if (current is Coroutine c) { if (c.finished) continue; wait = Wait.Coroutine; m_waitCoroutine = c; return; }
				if (current is AsyncOperation op) { if (op.isDone) continue; wait = Wait.Async; m_waitAsync = op; return; }
				if (current is IEnumerator nested) { m_stack.Push(nested); continue; }
				wait = Wait.NextFrame;
				return;
			}
			if (!finished) Stop();
		}
	}
}

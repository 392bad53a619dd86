// Stand-in for Unity's coroutine types (the Unity engine is not on this machine): Coroutine, the
// yield instructions and AsyncOperation, run by the scheduler StandIn.Coroutines once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Coroutine holds a running coroutine's stack of nested enumerators, its current wait and when
	/// it may resume. Coroutines.Start runs it up to its first yield, and Resume, called by the
	/// frame loop for each phase, steps in start order those whose wait is over. A null wait
	/// resumes next frame, WaitForSeconds by Time.time, a Coroutine or AsyncOperation once done,
	/// and a CustomYieldInstruction is polled each frame until keepWaiting is false.
	/// </summary>
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal object m_Wait;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;

		internal Coroutine () { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds (float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext () { return keepWaiting; }
		public virtual void Reset () { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime (float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_WaitUntil) return true;
				m_WaitUntil = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil (Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// In this stub, a handler added after the operation is done is never called; Unity calls
		/// it at once.
		/// </summary>
		public event Action<AsyncOperation> completed;

		// Marks the operation done (on the main thread, from the frame loop).
		protected internal void SetDone () { isDone = true; completed?.Invoke(this); }
	}
}

namespace UnityEngine.StandIn
{
	// The coroutine scheduler: a coroutine runs at once up to its first yield, then resumes after
	// Update (null, WaitForSeconds, a Coroutine or AsyncOperation), after FixedUpdate or at the end of
	// the frame. Nested IEnumerators run inline. Coroutines stop with their object's deactivation.
	public static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { m_Owner = owner, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			s_Running.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop (MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in owner.m_Coroutines.ToArray())
				if (match(c)) Finish(c);
		}

		internal static void StopAll (MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.m_Coroutines.ToArray()) Finish(c);
		}

		static void Finish (Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			c.m_Owner.m_Coroutines.Remove(c);
			s_Running.Remove(c);
		}

		static void Step (Coroutine c)
		{
			c.m_Wait = null;
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_Done) return;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) Finish(c);
					continue;
				}
				if (top is CustomYieldInstruction)
				{
					Wait(c, null);
					return;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				Wait(c, current);
				return;
			}
		}

		static void Wait (Coroutine c, object instruction)
		{
			c.m_Wait = instruction;
			c.m_ResumeFrame = Time.frameCount + 1;
			if (instruction is WaitForSeconds w) c.m_ResumeTime = Time.time + w.m_Seconds;
			if (instruction is WaitForEndOfFrame && !Engine.inEndOfFrame) c.m_ResumeFrame = Time.frameCount;
		}

		static bool Ready (Coroutine c)
		{
			switch (c.m_Wait)
			{
				case WaitForSeconds _: return Time.time >= c.m_ResumeTime;
				case Coroutine other: return other.m_Done;
				case AsyncOperation op: return op.isDone;
				case WaitForEndOfFrame _:
				case WaitForFixedUpdate _: return false;
				default: return Time.frameCount >= c.m_ResumeFrame;
			}
		}

		// Resumes, in start order, the coroutines whose wait is over for the given phase.
		internal static void Resume (Type phase)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done) continue;
				MonoBehaviour owner = c.m_Owner;
				if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				bool ready = phase == null ? Ready(c)
					: phase == typeof(WaitForEndOfFrame) ? c.m_Wait is WaitForEndOfFrame && Time.frameCount >= c.m_ResumeFrame
					: c.m_Wait is WaitForFixedUpdate && Time.frameCount >= c.m_ResumeFrame;
				if (ready) Step(c);
			}
		}

		internal static void Clear () { s_Running.Clear(); }
	}
}

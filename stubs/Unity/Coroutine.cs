// Stand-in for Unity's coroutines and yield instructions: null, WaitForSeconds(Realtime), WaitForEndOfFrame,
// WaitForFixedUpdate, WaitUntil/WaitWhile, CustomYieldInstruction, AsyncOperation, nested IEnumerator and Coroutine.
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
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress here is only 0 before completion and 1 after, unlike Unity, whose progress also
		/// passes through values in between while the operation runs.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;
		internal void Complete() { done = true; completed?.Invoke(this); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		Func<bool> waiting;
		bool atEndOfFrame;
		internal string methodName;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

		internal void Stop()
		{
			finished = true;
			owner.coroutines.Remove(this);
		}

		internal void EndOfFrame()
		{
			if (!atEndOfFrame) return;
			atEndOfFrame = false;
			waiting = null;
			Advance();
		}

		// Runs the routine until it yields something that is not ready yet.
		internal void Advance()
		{
			if (finished || atEndOfFrame) return;
			if (waiting != null)
			{
				if (!waiting()) return;
				waiting = null;
			}
			while (!finished)
			{
				IEnumerator top = stack.Peek();
				bool more = false;
				Engine.Guard(() => more = top.MoveNext());
				if (finished) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object current = top.Current;
				int frame = Time.frameCount;
				switch (current)
				{
					case null:
						waiting = () => Time.frameCount > frame;
						return;
					case WaitForSeconds w:
						float until = Time.time + w.seconds;
						waiting = () => Time.time >= until;
						return;
					case WaitForEndOfFrame _:
						atEndOfFrame = true;
						return;
					case Coroutine other:
						waiting = () => other.finished;
						return;
					case AsyncOperation op:
						waiting = () => op.isDone;
						return;
					case CustomYieldInstruction custom:
						if (!custom.keepWaiting) { waiting = () => Time.frameCount > frame; return; }
						waiting = () => !custom.keepWaiting;
						return;
					case IEnumerator nested:
						stack.Push(nested);
						continue;
					// WaitForFixedUpdate has no case of its own, so it lands here and simply waits
					// for the next frame, unlike Unity, which resumes it after the next
					// FixedUpdate step.
					default:
						waiting = () => Time.frameCount > frame;
						return;
				}
			}
		}
	}
}

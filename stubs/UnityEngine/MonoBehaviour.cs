// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value) =>
			StartCoroutine(Messages.Invoke(this, methodName, value, true, out _, false) as IEnumerator, methodName);
		Coroutine StartCoroutine(IEnumerator routine, string methodName) {
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = this, routine = routine, methodName = methodName };
			co.stack.Push(routine);
			EngineHost.coroutines.Add(co);
			co.Advance();
			return co;
		}
		public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutines(c => c.owner == this && c.routine == routine);
		public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutines(c => c == routine);
		public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(c => c.owner == this && c.methodName == methodName);
		public void StopAllCoroutines() => EngineHost.StopCoroutines(c => c.owner == this);

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) =>
			EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, method = methodName, due = Time.time + time, repeat = repeatRate });
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done;

		// Runs the routine up to its next yield; nested enumerators run inside it.
		internal void Advance() {
			while (!done && stack.Count > 0) {
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); break; }
				if (!moved) { stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator nested) { stack.Push(nested); continue; }
				wait = cur;
				waitFrame = Time.frameCount;
				if (cur is WaitForSeconds w) waitUntil = Time.time + w.seconds;
				return;
			}
			EngineHost.StopCoroutines(c => c == this);
		}

		internal bool Ready() {
			switch (wait) {
				case WaitForEndOfFrame _: return false;
				case WaitForSeconds _: return Time.frameCount > waitFrame && Time.time >= waitUntil;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > waitFrame;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSecondsRealtime : IEnumerator {
		readonly float seconds;
		float until = -1f;
		public WaitForSecondsRealtime(float time) { seconds = time; }
		public object Current => null;
		public bool MoveNext() {
			if (until < 0f) until = Time.realtimeSinceStartup + seconds;
			if (Time.realtimeSinceStartup < until) return true;
			until = -1f;
			return false;
		}
		public void Reset() => until = -1f;
	}

	public class AsyncOperation : YieldInstruction {
		internal bool activation = true;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get => activation; set => activation = value; }
		internal void Finish() {
			isDone = true;
			progress = 1f;
		}
	}
}

// A plain stand-in for the Unity engine: MonoBehaviour (lifecycle state, coroutines) and the yield instructions
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>The coroutines started on this behaviour and not yet ended; the frame loop runs them.</summary>
        readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool awoken, started, live;

        /// <summary>Runs the routine up to its first yield now, as Unity does; the frames run the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step(this);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }

        internal void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray()) if (!c.done && c.Ready(endOfFrame)) c.Step(this);
        }

        internal void Ended(Coroutine c) => coroutines.Remove(c);

        /// <summary>Sends Awake (once the object is active), then OnEnable or OnDisable when the live state changes;
        /// an inactive object's coroutines stop.</summary>
        internal void Refresh()
        {
            if (destroyed || gameObject.asset) return;
            if (gameObject.activeInHierarchy && !awoken) { awoken = true; Player.Send(this, "Awake"); }
            bool now = !destroyed && enabled && gameObject.activeInHierarchy;
            if (now != live) { live = now; Player.Send(this, now ? "OnEnable" : "OnDisable"); }
            if (!gameObject.activeInHierarchy) StopAllCoroutines();
        }
    }

    public class YieldInstruction { }

    /// <summary>A running routine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        float resumeAt;
        int steppedIn = -1;
        internal bool done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        internal bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || steppedIn == Player.frameCount) return false;
            if (waitFor is Coroutine c) return c.done;
            if (waitFor is AsyncOperation op) return op.isDone;
            return Time.time >= resumeAt;
        }

        internal void Step(MonoBehaviour owner)
        {
            steppedIn = Player.frameCount;
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); break; }
                if (!more) { stack.Pop(); continue; }
                waitFor = top.Current;
                resumeAt = waitFor is WaitForSeconds w ? Time.time + w.seconds : 0;
                if (waitFor is IEnumerator nested) { stack.Push(nested); continue; }
                return;
            }
            done = true;
            owner.Ended(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits a frame at a time while keepWaiting holds.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }
}

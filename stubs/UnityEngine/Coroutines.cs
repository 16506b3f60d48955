// Stand-in for the Unity engine: coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    // Runs as a nested routine that yields while the predicate holds.
    public sealed class WaitWhile : IEnumerator
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public object Current { get { return null; } }
        public bool MoveNext() { return predicate(); }
        public void Reset() { }
    }

    // A running routine: a stack of nested enumerators and what the top one waits for.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal bool endOfFrame;
        float waitUntil;
        Coroutine waitFor;
        int resumedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(bool atEndOfFrame)
        {
            if (done || endOfFrame != atEndOfFrame) return false;
            if (atEndOfFrame) return true;
            if (resumedFrame == Time.frameCount) return false;
            if (waitFor != null) return waitFor.done;
            return Time.time >= waitUntil;
        }

        internal void Resume()
        {
            resumedFrame = Time.frameCount;
            endOfFrame = false;
            waitFor = null;
            waitUntil = 0f;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                var y = top.Current;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                else if (y is WaitForEndOfFrame) endOfFrame = true;
                else if (y is Coroutine c) waitFor = c;
                else if (y is IEnumerator e)
                {
                    stack.Push(e);
                    continue;
                }
                // Any other yielded value, null included, resumes the routine on a later frame, so
                // an AsyncOperation yielded here is not waited on as it is in Unity.
                return;
            }
        }
    }
}

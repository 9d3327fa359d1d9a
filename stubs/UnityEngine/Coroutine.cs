// Stand-in for Unity's coroutine types (engine, not rebuilt): Coroutine, YieldInstruction and the wait
// instructions, with the scheduler that resumes them in the frame loop, and Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines and delayed calls from the frame loop. Coroutines.Start runs a routine at
    /// once up to its first yield, and each coroutine keeps a stack of nested enumerators so a
    /// yielded IEnumerator runs inside it. Run(kind) resumes those whose wait is over and ends
    /// those whose owner was destroyed or is inactive. A coroutine waiting on another resumes when
    /// that one finishes, even by an exception. Invoker keeps each call with a due game time and
    /// runs it once per frame when due, moving a repeating call on by its period.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Other, Done }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_method;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal Wait m_wait;
        internal long m_mark;        // frame or end-of-frame count at the time of the yield
        internal double m_until;     // game time for WaitForSeconds
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (!owner.m_go.activeInHierarchy || owner.m_go.IsAsset || owner.m_destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine, m_method = method };
            c.m_stack.Push(routine);
            s_all.Add(c);
            Resume(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_all.ToArray()) if (c.m_owner == (object)owner && c.m_wait != Coroutine.Wait.Done && match(c)) Finish(c, false);
        }

        static void Finish(Coroutine c, bool wakeWaiters)
        {
            c.m_wait = Coroutine.Wait.Done;
            c.m_stack.Clear();
            s_all.Remove(c);
            if (!wakeWaiters) return;
            foreach (var w in c.m_waiters.ToArray()) if (w.m_wait == Coroutine.Wait.Other) Resume(w);
            c.m_waiters.Clear();
        }

        // runs the coroutine up to its next yield and notes what it waits for
        static void Resume(Coroutine c)
        {
            while (true)
            {
                if (c.m_wait == Coroutine.Wait.Done) return;
                var top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, true);
                    return;
                }
                if (c.m_wait == Coroutine.Wait.Done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c, true); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.m_stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_wait == Coroutine.Wait.Done) continue;
                        c.m_wait = Coroutine.Wait.Other;
                        other.m_waiters.Add(c);
                        return;
                    case WaitForSeconds ws:
                        c.m_wait = Coroutine.Wait.Seconds;
                        c.m_until = Engine.s_time + ws.m_Seconds;
                        c.m_mark = Engine.s_frame;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_wait = Coroutine.Wait.EndOfFrame;
                        c.m_mark = Engine.s_endOfFrames;
                        return;
                    default:
                        c.m_wait = Coroutine.Wait.Frame;
                        c.m_mark = Engine.s_frame;
                        return;
                }
            }
        }

        // resumes the coroutines whose wait of the given kind is over
        internal static void Run(Coroutine.Wait kind)
        {
            foreach (var c in s_all.ToArray())
            {
                if (c.m_wait == Coroutine.Wait.Done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.m_go.activeInHierarchy) { Finish(c, false); continue; }
                bool ready = kind switch
                {
                    Coroutine.Wait.Frame => (c.m_wait == Coroutine.Wait.Frame && c.m_mark < Engine.s_frame)
                        || (c.m_wait == Coroutine.Wait.Seconds && c.m_mark < Engine.s_frame && Engine.s_time >= c.m_until),
                    Coroutine.Wait.EndOfFrame => c.m_wait == kind && c.m_mark < Engine.s_endOfFrames,
                    _ => false,
                };
                if (ready) Resume(c);
            }
        }
    }

    internal static class Invoker
    {
        sealed class Call
        {
            public MonoBehaviour target;
            public string method;
            public double due; public float repeat;
            public bool removed;   // taken out of s_calls (done, cancelled or cleared); never put back
        }

        static readonly List<Call> s_calls = new List<Call>();

        internal static void Add(MonoBehaviour target, string method, float time, float repeat)
        {
            if (Engine.FindMethod(target.GetType(), method, false) == null)
            {
                Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{method} couldn't be called.");
                return;
            }
            s_calls.Add(new Call { target = target, method = method, due = Engine.s_time + time, repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            foreach (var c in s_calls) if (c.target == (object)target && (method == null || c.method == method)) c.removed = true;
            s_calls.RemoveAll(c => c.removed);
        }

        internal static void Clear()
        {
            foreach (var c in s_calls) c.removed = true;
            s_calls.Clear();
        }

        static void Remove(Call c)
        {
            c.removed = true;
            s_calls.Remove(c);
        }

        internal static void Run()
        {
            foreach (var c in s_calls.ToArray())
            {
                if (c.removed) continue;
                if (c.target.m_destroyed) { Remove(c); continue; }
                if (c.due > Engine.s_time) continue;
                if (c.repeat > 0f) c.due += c.repeat; else Remove(c);
                if (c.target.m_go.activeInHierarchy || c.repeat <= 0f)
                    Engine.Call(c.target, Engine.FindMethod(c.target.GetType(), c.method, false), null);
            }
        }
    }
}

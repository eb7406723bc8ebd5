// Stand-in for Unity's coroutine types (Unity engine): YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation, and the scheduler that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal bool m_InStep;
        // What the coroutine waits for.
        internal CoroutineScheduler.WaitKind m_WaitKind;
        internal int m_WaitFrame;
        internal double m_WaitTime;
        internal object m_WaitObject;
        // Nested coroutine started from a yielded IEnumerator (stopped with this one).
        internal Coroutine m_Child;
        internal List<Coroutine> m_Waiters;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_WaitUntilTime = -1;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0)
                {
                    m_WaitUntilTime = Time.realtimeSinceStartupAsDouble + waitTime;
                }
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntilTime;
                if (!wait)
                {
                    Reset();
                }
                return wait;
            }
        }

        public override void Reset()
        {
            m_WaitUntilTime = -1;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        [NonSerialized] internal bool m_IsDone = true;

        public AsyncOperation()
        {
        }

        public virtual bool isDone
        {
            get { return m_IsDone; }
        }

        public virtual float progress
        {
            // Progress here is only 0 or 1, taken from isDone, and allowSceneActivation is kept as
            // a plain value. Unity reports in-between progress while the operation runs, and a
            // scene load held with allowSceneActivation set to false stops at 0.9.
            get { return isDone ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class CoroutineScheduler
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            Custom,
            AsyncOperation,
        }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static int runningCount
        {
            get { return s_Running.Count; }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_Running)
            {
                c.m_Done = true;
            }
            s_Running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.m_Owner = owner;
            coroutine.m_Routine = routine;
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine == null || coroutine.m_Done)
            {
                return;
            }
            coroutine.m_Done = true;
            s_Running.Remove(coroutine);
            if (coroutine.m_Child != null)
            {
                Stop(coroutine.m_Child);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner) && c.m_Routine == routine)
                {
                    Stop(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (s_Running.Count == 0)
            {
                return;
            }
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    Stop(c);
                }
            }
        }

        // Runs the coroutine until its next yield, then records what it waits for.
        private static void Step(Coroutine c)
        {
            c.m_InStep = true;
            try
            {
                while (!c.m_Done)
                {
                    bool moved;
                    try
                    {
                        moved = c.m_Routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c.m_Owner);
                        moved = false;
                    }
                    if (c.m_Done)
                    {
                        return;
                    }
                    if (!moved)
                    {
                        Finish(c);
                        return;
                    }
                    if (Wait(c, c.m_Routine.Current))
                    {
                        return;
                    }
                }
            }
            finally
            {
                c.m_InStep = false;
            }
        }

        // Sets up the wait for a yielded value; false when it is already satisfied (continue at once).
        private static bool Wait(Coroutine c, object yielded)
        {
            c.m_WaitObject = null;
            c.m_WaitFrame = Time.frameCount;
            if (yielded == null)
            {
                c.m_WaitKind = WaitKind.NextFrame;
                return true;
            }
            if (yielded is WaitForSeconds seconds)
            {
                c.m_WaitKind = WaitKind.Seconds;
                c.m_WaitTime = Time.timeAsDouble + seconds.m_Seconds;
                return true;
            }
            if (yielded is WaitForEndOfFrame)
            {
                c.m_WaitKind = WaitKind.EndOfFrame;
                return true;
            }
            if (yielded is Coroutine other)
            {
                if (other.m_Done)
                {
                    return false;
                }
                c.m_WaitKind = WaitKind.Coroutine;
                c.m_WaitObject = other;
                AddWaiter(other, c);
                return true;
            }
            if (yielded is CustomYieldInstruction custom)
            {
                bool keepWaiting;
                try
                {
                    keepWaiting = custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    keepWaiting = false;
                }
                if (!keepWaiting)
                {
                    return false;
                }
                c.m_WaitKind = WaitKind.Custom;
                c.m_WaitObject = custom;
                return true;
            }
            if (yielded is AsyncOperation operation)
            {
                c.m_WaitKind = WaitKind.AsyncOperation;
                c.m_WaitObject = operation;
                return true;
            }
            if (yielded is IEnumerator nested)
            {
                Coroutine child = new Coroutine();
                child.m_Owner = c.m_Owner;
                child.m_Routine = nested;
                c.m_Child = child;
                c.m_WaitKind = WaitKind.Coroutine;
                c.m_WaitObject = child;
                AddWaiter(child, c);
                s_Running.Add(child);
                Step(child);
                if (child.m_Done)
                {
                    c.m_Child = null;
                    return false;
                }
                return true;
            }
            c.m_WaitKind = WaitKind.NextFrame;
            return true;
        }

        private static void AddWaiter(Coroutine target, Coroutine waiter)
        {
            if (target.m_Waiters == null)
            {
                target.m_Waiters = new List<Coroutine>();
            }
            target.m_Waiters.Add(waiter);
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Running.Remove(c);
            if (c.m_Waiters == null)
            {
                return;
            }
            List<Coroutine> waiters = c.m_Waiters;
            c.m_Waiters = null;
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.m_Done && !waiter.m_InStep && waiter.m_WaitKind == WaitKind.Coroutine && waiter.m_WaitObject == c)
                {
                    if (waiter.m_Child == c)
                    {
                        waiter.m_Child = null;
                    }
                    waiter.m_WaitKind = WaitKind.None;
                    Step(waiter);
                }
            }
        }

        // Resumes coroutines whose wait ended (after Update, before LateUpdate).
        internal static void ResumeFrameWaits()
        {
            if (s_Running.Count == 0)
            {
                return;
            }
            int frame = Time.frameCount;
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done || c.m_InStep)
                {
                    continue;
                }
                bool resume;
                switch (c.m_WaitKind)
                {
                    case WaitKind.NextFrame:
                        resume = frame > c.m_WaitFrame;
                        break;
                    case WaitKind.Seconds:
                        resume = frame > c.m_WaitFrame && Time.timeAsDouble >= c.m_WaitTime;
                        break;
                    case WaitKind.Custom:
                        resume = !KeepWaiting(c);
                        break;
                    case WaitKind.AsyncOperation:
                        resume = IsDone(c);
                        break;
                    default:
                        resume = false;
                        break;
                }
                if (resume)
                {
                    c.m_WaitKind = WaitKind.None;
                    Step(c);
                }
            }
        }

        // Resumes coroutines waiting for the end of the frame.
        internal static void ResumeEndOfFrame()
        {
            if (s_Running.Count == 0)
            {
                return;
            }
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (!c.m_Done && !c.m_InStep && c.m_WaitKind == WaitKind.EndOfFrame)
                {
                    c.m_WaitKind = WaitKind.None;
                    Step(c);
                }
            }
        }

        private static bool KeepWaiting(Coroutine c)
        {
            try
            {
                return ((CustomYieldInstruction)c.m_WaitObject).keepWaiting;
            }
            catch (Exception e)
            {
                Debug.LogException(e, c.m_Owner);
                return false;
            }
        }

        private static bool IsDone(Coroutine c)
        {
            try
            {
                return ((AsyncOperation)c.m_WaitObject).isDone;
            }
            catch (Exception e)
            {
                Debug.LogException(e, c.m_Owner);
                return true;
            }
        }
    }
}

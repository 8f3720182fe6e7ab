// Stand-in for Unity's coroutine types: Coroutine (stepped by EngineLoop), the yield instructions and
// AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Only 0 or 1 in this stub, whereas Unity reports intermediate values while the operation
        /// runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// A handler added after Complete is never called in this stub, whereas Unity calls a
        /// handler registered after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_Method;
        internal bool m_Done;
        internal object m_WaitOn;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        Phase m_Phase;
        int m_ReadyFrame;
        double m_Until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Method = method;
            m_Stack.Push(routine);
        }

        internal bool IsReady(Phase phase)
        {
            if (phase != m_Phase || (phase == Phase.Fixed ? Time.s_FixedSteps : Time.frameCount) < m_ReadyFrame)
            {
                return false;
            }
            return m_WaitOn switch
            {
                Coroutine c => c.m_Done,
                AsyncOperation op => op.isDone,
                _ => Time.s_Time + 1e-5 >= m_Until
            };
        }

        internal void Advance()
        {
            m_WaitOn = null;
            m_Until = 0;
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    EngineLoop.ResumeWaitersOn(this);
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    m_Done = true;
                    EngineLoop.ResumeWaitersOn(this);
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                m_Phase = Phase.Update;
                m_ReadyFrame = Time.frameCount + 1;
                switch (y)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine c when c.m_Done:
                    case AsyncOperation op when op.isDone:
                        continue;
                    case Coroutine _:
                    case AsyncOperation _:
                        m_WaitOn = y;
                        m_ReadyFrame = 0;
                        return;
                    case WaitForSeconds w:
                        m_Until = Time.s_Time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_Phase = Phase.EndOfFrame;
                        m_ReadyFrame = EngineLoop.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case WaitForFixedUpdate _:
                        m_Phase = Phase.Fixed;
                        m_ReadyFrame = Time.s_FixedSteps + 1;
                        return;
                    default:
                        return;
                }
            }
        }
    }
}

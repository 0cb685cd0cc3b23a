// Stand-in for part of the game engine (UnityEngine): coroutines, yield instructions and async operations.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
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

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.unscaledTime + waitTime;
                }
                if (Time.unscaledTime < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;

        public virtual bool isDone => m_done;

        /// <summary>
        /// The setter is public in this stub, while Unity's progress can only be read.
        /// </summary>
        public float progress { get; set; }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        // Marks the operation finished (progress 1) and fires completed.
        public void Finish()
        {
            if (m_done)
            {
                return;
            }
            m_done = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Fixed, Update, EndOfFrame
        }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_method;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float until;
        int frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_owner = owner;
            m_routine = routine;
            m_method = method;
            stack.Push(routine);
        }

        internal void Advance()
        {
            while (!m_done)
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
                    m_done = true;
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        m_done = true;
                        foreach (var co in EngineLoop.coroutines.ToArray())
                        {
                            if (!co.m_done && co.wait == this)
                            {
                                co.wait = null;
                                co.Advance();
                            }
                        }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator e2)
                {
                    stack.Push(e2);
                    continue;
                }
                wait = y;
                frame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    until = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        bool Ready(Phase phase)
        {
            if (wait is WaitForFixedUpdate)
            {
                return phase == Phase.Fixed;
            }
            if (wait is WaitForEndOfFrame)
            {
                return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update)
            {
                return false;
            }
            switch (wait)
            {
                case WaitForSeconds _:
                    return Time.frameCount > frame && Time.time >= until - 1e-5f;
                case Coroutine c:
                    return c.m_done;
                case AsyncOperation a:
                    return a.isDone;
                default:
                    return Time.frameCount > frame;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var co in EngineLoop.coroutines.ToArray())
            {
                if (co.m_done)
                {
                    continue;
                }
                if (!co.m_owner)
                {
                    co.m_done = true;
                    continue;
                }
                if (co.Ready(phase))
                {
                    co.Advance();
                }
            }
        }
    }
}

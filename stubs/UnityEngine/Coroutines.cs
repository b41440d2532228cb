// Stand-in for Unity's coroutines, written for this project: Coroutine, the yield instructions
// (WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame) and their scheduling.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of the values a coroutine yields to wait.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// Waits for game time (stopped while timeScale is 0).
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    /// <summary>
    /// Waits for unscaled time.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSecondsRealtime(float time)
        {
            mSeconds = time;
        }
    }

    /// <summary>
    /// Resumes at the end of the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A running routine; another coroutine may yield it to wait for its end.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        internal bool mDone;
        internal bool mEndOfFrame;
        internal int mFrame;
        internal double mUntil;
        internal double mRealUntil;
        internal Coroutine mWaitFor;
        internal Coroutine mWaiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
        }
    }

    public static partial class Engine
    {
        private static readonly List<Coroutine> mCoroutines = new List<Coroutine>();

        /// <summary>
        /// Refused (logged, null) on an inactive object, as Unity does.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.IsLive)
            {
                Print("log: Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            mCoroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>
        /// Coroutines end when their behaviour is destroyed or its object stops being active.
        /// </summary>
        private static void StopDeadCoroutines()
        {
            mCoroutines.FindAll(c => !c.mOwner || !c.mOwner.gameObject.IsLive).ForEach(c => c.mDone = true);
        }

        /// <summary>
        /// Resumes the coroutines whose wait is over (yielded in an earlier frame), or at the end
        /// of the frame those waiting for it.
        /// </summary>
        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in mCoroutines.ToArray())
            {
                bool ready = endOfFrame ? c.mEndOfFrame : !c.mEndOfFrame && Time.frameCount > c.mFrame
                    && (null == c.mWaitFor || c.mWaitFor.mDone) && Time.mTime >= c.mUntil && Time.mUnscaledTime >= c.mRealUntil;
                if (ready && !c.mDone)
                {
                    c.mEndOfFrame = false;
                    Step(c);
                }
            }
            mCoroutines.RemoveAll(c => c.mDone);
        }

        /// <summary>
        /// Runs the routine to its next yield and records what it waits for; at its end a
        /// coroutine waiting for it goes on at once.
        /// </summary>
        private static void Step(Coroutine c)
        {
            bool more = false;
            try
            {
                more = c.mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e, c.mRoutine.GetType(), "MoveNext");
            }
            if (c.mDone)
            {
                return;
            }
            if (!more)
            {
                c.mDone = true;
                if (null != c.mWaiter && !c.mWaiter.mDone)
                {
                    Step(c.mWaiter);
                }
                return;
            }
            object yielded = c.mRoutine.Current;
            if (yielded is IEnumerator nested)
            {
                yielded = c.mOwner.StartCoroutine(nested);
            }
            c.mFrame = Time.frameCount;
            c.mUntil = yielded is WaitForSeconds w ? Time.mTime + w.mSeconds - 1e-5 : 0;
            c.mRealUntil = yielded is WaitForSecondsRealtime r ? Time.mUnscaledTime + r.mSeconds - 1e-5 : 0;
            c.mEndOfFrame = yielded is WaitForEndOfFrame;
            c.mWaitFor = yielded as Coroutine;
            if (null != c.mWaitFor)
            {
                c.mWaitFor.mWaiter = c;
            }
        }
    }
}

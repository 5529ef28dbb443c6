// Stand-in for the Loom threading plug-in (namespace Frankfort.Threading): real threads; work handed
// to the main thread runs in the next frame (the caller waits when asked to); the waits block
// until the frame clock gets there. In safe mode a thread's exception is logged, not thrown.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
    public static class Loom
    {
        static readonly object clock = new object();
        static readonly Queue<(Action act, bool safe, int[] done)> queue = new Queue<(Action, bool, int[])>();

        public static Thread StartSingleThread(ThreadStart target, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal, bool safeMode = true) =>
            Start(() => target(), priority, safeMode);

        public static Thread StartSingleThread(ParameterizedThreadStart target, object argument, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal, bool safeMode = true) =>
            Start(() => target(argument), priority, safeMode);

        static Thread Start(Action body, System.Threading.ThreadPriority priority, bool safeMode)
        {
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) when (safeMode) { Debug.LogError(e.GetType().Name + ": " + e.Message); }
            }) { IsBackground = true, Priority = priority };
            thread.Start();
            return thread;
        }

        public static void DispatchToMainThread(Action dispatchCall, bool waitForExecution = false, bool safeMode = true)
        {
            var done = new int[1];
            lock (clock)
            {
                queue.Enqueue((dispatchCall, safeMode, done));
                while (waitForExecution && done[0] == 0) Monitor.Wait(clock);
            }
        }

        public static void WaitForNextFrame(int waitFrames = 1)
        {
            lock (clock)
            {
                int until = Engine.FrameCount + waitFrames;
                while (Engine.FrameCount < until) Monitor.Wait(clock);
            }
        }

        public static void WaitForSeconds(float seconds)
        {
            lock (clock)
            {
                float until = Engine.Time + seconds;
                while (Engine.Time < until - 1e-4f) Monitor.Wait(clock);
            }
        }

        /// <summary>Runs on the main thread each frame: the queued work, then wakes the waiting threads.</summary>
        [ModuleInitializer]
        internal static void Hook() => Engine.Tick += () =>
        {
            List<(Action act, bool safe, int[] done)> work;
            lock (clock) { work = new List<(Action, bool, int[])>(queue); queue.Clear(); }
            foreach (var w in work)
            {
                try { w.act(); }
                catch (Exception e) when (w.safe) { Debug.LogException(e); }
                finally { w.done[0] = 1; }
            }
            lock (clock) Monitor.PulseAll(clock);
        };
    }
}

// Stand-in for the Loom threading plug-in (namespace Frankfort.Threading): real threads; work handed
// to the main thread runs in the next frame (the caller waits when asked to); the waits block
// until the frame clock gets there. Threads move in step with the frames: each frame waits until
// every thread is parked in one of these waits or has ended, so runs repeat. In safe mode a
// thread's exception is logged, not thrown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
    public static class Loom
    {
        static readonly object clock = new object();
        static readonly Queue<(Action act, bool safe, bool[] done)> queue = new Queue<(Action, bool, bool[])>();
        static readonly List<Func<bool>> parked = new List<Func<bool>>();
        static int busy;   // threads running, not parked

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
                finally { lock (clock) { busy--; Monitor.PulseAll(clock); } }
            }) { IsBackground = true, Priority = priority };
            lock (clock) busy++;
            thread.Start();
            return thread;
        }

        /// <summary>Parks the calling thread until the main thread finds it ready (called holding the lock).</summary>
        static void Park(Func<bool> ready)
        {
            if (ready()) return;
            parked.Add(ready);
            busy--;
            Monitor.PulseAll(clock);
            try
            {
                while (parked.Contains(ready)) Monitor.Wait(clock);
            }
            catch (ThreadInterruptedException)
            {
                if (parked.Remove(ready)) busy++;
                throw;
            }
        }

        public static void DispatchToMainThread(Action dispatchCall, bool waitForExecution = false, bool safeMode = true)
        {
            var done = new bool[1];
            lock (clock)
            {
                queue.Enqueue((dispatchCall, safeMode, done));
                if (waitForExecution) Park(() => done[0]);
            }
        }

        public static void WaitForNextFrame(int waitFrames = 1)
        {
            lock (clock)
            {
                int until = Engine.FrameCount + waitFrames;
                Park(() => Engine.FrameCount >= until);
            }
        }

        public static void WaitForSeconds(float seconds)
        {
            lock (clock)
            {
                float until = Engine.Time + seconds;
                Park(() => Engine.Time >= until - 1e-4f);
            }
        }

        /// <summary>Each frame on the main thread: the queued work, then the threads whose wait is over, until all are parked again.</summary>
        [ModuleInitializer]
        internal static void Hook() => Engine.Tick += () =>
        {
            lock (clock)
            {
                var work = queue.ToList();
                queue.Clear();
                foreach (var w in work)
                {
                    try { w.act(); }
                    catch (Exception e) when (w.safe) { Debug.LogException(e); }
                    finally { w.done[0] = true; }
                }
                foreach (var ready in parked.Where(r => r()).ToList()) { parked.Remove(ready); busy++; }
                Monitor.PulseAll(clock);
                while (busy > 0 && Monitor.Wait(clock, 5000)) { }
            }
        };
    }
}

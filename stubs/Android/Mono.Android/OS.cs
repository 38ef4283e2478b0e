// Stand-in for Android.OS (Mono.Android): the main thread's message loop (Looper/Handler), Bundle, Build.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            // The stand-in phone runs Android 13.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values;

        public Bundle() { values = new Dictionary<string, object>(); }
        public Bundle(Bundle bundle) { values = new Dictionary<string, object>(bundle.values); }

        public bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }

    /// <summary>A thread's message loop. The main looper runs the app's UI thread: posted work, timers and await continuations.</summary>
    public sealed class Looper
    {
        static Looper mainLooper;
        [ThreadStatic] static Looper myLooper;

        readonly object gate = new object();
        readonly List<(long when, long seq, Action action)> queue = new List<(long, long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Func<bool>> idleHandlers = new List<Func<bool>>();
        long seq, lastBusy;
        bool busy, quitting;

        Looper() { Thread = Thread.CurrentThread; }

        public Thread Thread { get; }
        public static Looper MainLooper => mainLooper;
        public static Looper MyLooper() => myLooper;
        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        /// <summary>What an exception thrown by posted work does; Android would end the process, the stand-in prints it.</summary>
        public static Action<Exception> UncaughtExceptionHandler { get; set; } = e => Console.Error.WriteLine($"FATAL EXCEPTION: main\n{e}");

        public static void Prepare() => myLooper = new Looper();

        public static void PrepareMainLooper()
        {
            Prepare();
            mainLooper = myLooper;
        }

        public static void Loop() => myLooper.Run();

        public void Quit()
        {
            lock (gate)
            {
                quitting = true;
                Monitor.PulseAll(gate);
            }
        }

        long Now => clock.ElapsedMilliseconds;

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (gate)
            {
                var item = (Now + Math.Max(0, delayMillis), seq++, action);
                int i = queue.Count;
                while (i > 0 && (queue[i - 1].when > item.Item1))
                    i--;
                queue.Insert(i, item);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the handler whenever the queue has no due work left (MessageQueue.IdleHandler); it stays while it returns true.</summary>
        public void AddIdleHandler(Func<bool> queueIdle)
        {
            lock (gate)
                idleHandlers.Add(queueIdle);
        }

        internal void Remove(Action action)
        {
            lock (gate)
                queue.RemoveAll(q => q.action == action);
        }

        /// <summary>True when no work is due or running and none ran for quietMillis.</summary>
        public bool IsIdle(long quietMillis)
        {
            lock (gate)
                return !busy && (queue.Count == 0 || queue[0].when > Now) && Now - lastBusy >= quietMillis;
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (true)
                    {
                        if (quitting)
                            return;
                        if (queue.Count > 0 && queue[0].when <= Now)
                        {
                            action = queue[0].action;
                            queue.RemoveAt(0);
                            busy = true;
                            break;
                        }
                        Monitor.Wait(gate, queue.Count > 0 ? (int)Math.Max(1, queue[0].when - Now) : Timeout.Infinite);
                    }
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UncaughtExceptionHandler?.Invoke(e);
                }
                List<Func<bool>> idle = null;
                lock (gate)
                {
                    if (queue.Count == 0 || queue[0].when > Now)
                        idle = idleHandlers.ToList();
                }
                foreach (var handler in idle ?? Enumerable.Empty<Func<bool>>())
                {
                    try
                    {
                        if (!handler())
                            lock (gate)
                                idleHandlers.Remove(handler);
                    }
                    catch (Exception e)
                    {
                        UncaughtExceptionHandler?.Invoke(e);
                    }
                }
                lock (gate)
                {
                    busy = false;
                    lastBusy = Now;
                }
            }
        }
    }

    /// <summary>Lets await continue on the looper's thread, as on Android's UI thread.</summary>
    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            looper.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, 0);
            done.Wait();
            if (error != null)
                throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }
        public bool Post(Action action) { Looper.Enqueue(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Looper.Enqueue(action, delayMillis); return true; }
        public void RemoveCallbacks(Action action) => Looper.Remove(action);
    }
}

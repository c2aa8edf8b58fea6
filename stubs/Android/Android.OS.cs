// Stand-in for android.os: Bundle, and the main thread (Looper with its message queue).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null) PutAll(other);
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void PutAll(Bundle other)
        {
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;
        public int GetInt(string key) => Get(key) is int i ? i : 0;
    }

    /// <summary>A thread with a message queue. The main looper runs the app's UI work, one message at a time.</summary>
    public sealed class Looper
    {
        sealed class Message
        {
            public long Due;
            public Action Action;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        readonly object gate = new object();
        readonly PriorityQueue<Message, (long, long)> queue = new PriorityQueue<Message, (long, long)>();
        long sequence;
        bool quitting;
        int running;

        /// <summary>Runs after every message on this looper (the Forms platform checks the visible page there).</summary>
        public event Action AfterMessage;

        /// <summary>Gets an exception that escaped a message (on a phone, the app would crash).</summary>
        public event Action<Exception> Uncaught;

        Looper(string name)
        {
            // On Android the main looper runs on the process's first thread. Here it is a new
            // background thread, so it does not keep the process alive.
            Thread = new Thread(Loop) { Name = name, IsBackground = true };
        }

        /// <summary>Starts a new main thread and makes it the main looper.</summary>
        public static Looper StartMainLooper()
        {
            var looper = new Looper("main");
            MainLooper = looper;
            looper.Thread.Start();
            return looper;
        }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        internal static long Now => Environment.TickCount64;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                // After Quit a post is dropped with no signal. Android's Handler.post returns
                // false once the looper is quitting.
                if (quitting) return;
                long due = Now + Math.Max(0, delayMillis);
                queue.Enqueue(new Message { Due = due, Action = action }, (due, sequence++));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>True while no message is running and none is due now (later, delayed ones do not count).</summary>
        public bool IsIdle
        {
            get
            {
                lock (gate)
                    return running == 0 && !(queue.TryPeek(out var m, out _) && m.Due <= Now);
            }
        }

        public void Quit()
        {
            lock (gate)
            {
                quitting = true;
                queue.Clear();
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Message next;
                lock (gate)
                {
                    while (true)
                    {
                        if (quitting) return;
                        if (queue.TryPeek(out next, out _))
                        {
                            long wait = next.Due - Now;
                            if (wait <= 0) { queue.Dequeue(); running = 1; break; }
                            Monitor.Wait(gate, (int)Math.Min(wait, int.MaxValue));
                        }
                        else Monitor.Wait(gate);
                    }
                }
                try
                {
                    next.Action();
                    AfterMessage?.Invoke();
                }
                catch (Exception e)
                {
                    Uncaught?.Invoke(e);
                }
                finally
                {
                    lock (gate) running = 0;
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

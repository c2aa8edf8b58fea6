// Stand-in for the phone: it starts the app as Android does (the [Application] class, then the launcher
// activity) on the Android stand-in's main thread, and plays the user: each command runs on the main thread,
// then the phone waits until the app is idle (main queue empty, no HTTP request in flight, no animation).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public sealed class Phone : IDisposable
    {
        /// <summary>How long a command may keep the app busy before the phone answers anyway.</summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>How long the app must stay quiet to count as idle.</summary>
        static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(150);

        Phone() { }

        /// <summary>
        /// Powers the phone on with the app's data in dataDir (kept across starts). With launch, the user taps the
        /// app's icon; without, the app is not running (until e.g. the boot broadcast). One phone at a time: a
        /// second start in the same process keeps the app's static state, where Android would start a new process.
        /// </summary>
        public static Phone Start(string dataDir, bool launch = true)
        {
            HttpWatch.Start();
            Host.PowerOn(typeof(com.norvirex.mall.Droid.MainActivity).Assembly, Path.GetFullPath(dataDir));
            var phone = new Phone();
            if (launch) Host.Launch();
            phone.Settle();
            return phone;
        }

        /// <summary>Runs one command (see Commands) and returns what the phone shows for it.</summary>
        public string Do(string command)
        {
            command = command.Trim();
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string output;
            if (verb == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(rest, out double s) ? s : 1));
                output = "";
            }
            else
            {
                output = OnMain(() => Commands.Run(verb, rest)) ?? "";
            }
            Settle();
            var crashes = Host.Screen.TakeCrashes();
            foreach (string crash in crashes) output += (output.Length > 0 && !output.EndsWith("\n") ? "\n" : "") + "crash: " + crash;
            return output;
        }

        /// <summary>Waits for idle; web views on screen then load what they were given, and the phone waits again.</summary>
        void Settle()
        {
            WaitIdle();
            for (int i = 0; i < 3 && OnMain(() => Commands.LoadWebViews()); i++) WaitIdle();
        }

        static T OnMain<T>(Func<T> work)
        {
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Host.Post(() =>
            {
                try { result = work(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error is CommandException) return (T)(object)("! " + error.Message);
            if (error != null) Host.Screen.AddCrash(error);
            return result;
        }

        /// <summary>Waits until the main queue is empty, no HTTP request is in flight and no animation runs, for QuietTime on end.</summary>
        static void WaitIdle()
        {
            var clock = Stopwatch.StartNew();
            TimeSpan quietSince = TimeSpan.Zero;
            bool quiet = false;
            long completed = ThreadPool.CompletedWorkItemCount;
            while (clock.Elapsed < Timeout)
            {
                long nowCompleted = ThreadPool.CompletedWorkItemCount;
                bool busy = !Host.MainLooper.IsIdle || HttpWatch.InFlight > 0 || LooperTicker.Running
                    || ThreadPool.PendingWorkItemCount > 0 || nowCompleted != completed || BusyWorkers() > 0;
                completed = nowCompleted;
                if (busy) quiet = false;
                else if (!quiet) { quiet = true; quietSince = clock.Elapsed; }
                else if (clock.Elapsed - quietSince >= QuietTime) return;
                Thread.Sleep(10);
            }
        }

        /// <summary>Thread-pool workers running app work now (a long completion handler counts as busy).</summary>
        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        /// <summary>Powers the phone off: the app's process ends; its data folder stays.</summary>
        public void Dispose() => Host.PowerOff();
    }

    /// <summary>A command the phone cannot carry out (unknown view, nothing to tap, ...).</summary>
    sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>Counts HTTP requests in flight, from the events of .NET's "System.Net.Http" event source.</summary>
    sealed class HttpWatch : EventListener
    {
        static int inFlight;
        static HttpWatch watch;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start() => watch ??= new HttpWatch();

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            // The first request creates the event source, so its start may come before the events are on: a stop
            // without a start is not counted, or the count would stay one short from then on.
            lock (typeof(HttpWatch))
            {
                if (e.EventName == "RequestStart") inFlight++;
                else if (e.EventName == "RequestStop" && inFlight > 0) inFlight--;
            }
        }
    }
}

// Stand-in for the Android system around the app: the process, the activity stack (activity manager),
// broadcast delivery to manifest receivers, the package's identity, and what the screen shows besides the
// app's own views (toasts, progress dialogs, alerts, intents that leave the app). The device stand-in drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.StandIn
{
    public static class Host
    {
        public const string PackageName = "com.norvirex.mall";

        public static Assembly AppAssembly { get; private set; }
        public static string DataDir { get; private set; }
        public static Looper MainLooper => Looper.MainLooper;
        public static Application Application { get; private set; }
        public static PackageManager PackageManager { get; } = new PackageManager();
        public static ScreenState Screen { get; private set; } = new ScreenState();

        /// <summary>The activity stack of the app's task, bottom first.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static Activity TopActivity => Activities.LastOrDefault();

        public static Type LauncherType =>
            AppAssembly?.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        public static string VersionName
        {
            get
            {
                string v = AppAssembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0";
                return v.Split('+')[0];
            }
        }

        /// <summary>Powers the phone on with the app installed: a main thread, no app process yet.</summary>
        public static void PowerOn(Assembly appAssembly, string dataDir)
        {
            PowerOff();
            AppAssembly = appAssembly;
            DataDir = dataDir;
            System.IO.Directory.CreateDirectory(dataDir);
            Screen = new ScreenState();
            Looper.StartMainLooper();
            MainLooper.Uncaught += e => Screen.AddCrash(e);
        }

        public static void PowerOff()
        {
            MainLooper?.Quit();
            Application = null;
            Activities.Clear();
        }

        /// <summary>Posts work to the main thread.</summary>
        public static void Post(Action action, long delayMillis = 0) => MainLooper.Post(action, delayMillis);

        /// <summary>Starts the app's process if it is not running: the [Application] class, then its OnCreate.</summary>
        static void EnsureProcess()
        {
            if (Application != null) return;
            Type type = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = type == null ? new Application()
                : (Application)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            Application.OnCreate();
        }

        /// <summary>The launcher's icon is tapped.</summary>
        public static void Launch() => Post(() =>
        {
            EnsureProcess();
            StartActivityNow(PackageManager.GetLaunchIntentForPackage(PackageName));
        });

        public static void StartActivity(Context from, Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            if (from != null && !(from is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException(
                    "Calling StartActivity() from outside of an Activity context requires the NewTask flag.");
            Post(() => StartActivityNow(intent));
        }

        static void StartActivityNow(Intent intent)
        {
            Type type = intent.Component?.Type;
            if (type == null)
            {
                // No activity of the app answers it: another app (browser, dialer, ...) would open.
                Screen.AddExternal(intent.ToString());
                return;
            }
            EnsureProcess();
            // Launching the app while its task is alive brings that task to the front.
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher) && Activities.Count > 0)
                return;
            Activity top = TopActivity;
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            if (top != null && top.GetType() == type && attribute?.LaunchMode == LaunchMode.SingleTop)
            {
                top.Intent = intent;
                top.PerformNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            if (top != null) top.PerformPause();
            Activities.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing) return;
            activity.PerformStart();
            activity.PerformResume();
            // An activity under a translucent one stays visible: paused, not stopped.
            if (top != null && !top.Destroyed && attribute?.Theme?.Contains("Translucent") != true)
            {
                top.Stopped = true;
                top.PerformStop();
            }
        }

        /// <summary>Ends an activity; the one below it comes back.</summary>
        public static void Finish(Activity activity) => Post(() => FinishNow(activity));

        static void FinishNow(Activity activity)
        {
            if (activity.Destroyed) return;
            activity.IsFinishing = true;
            bool wasTop = TopActivity == activity;
            if (wasTop) activity.PerformPause();
            Activities.Remove(activity);
            if (wasTop && TopActivity != null)
            {
                if (TopActivity.Stopped) TopActivity.PerformStart();
                TopActivity.Stopped = false;
                TopActivity.PerformResume();
            }
            if (!activity.Stopped) activity.PerformStop();
            activity.Destroyed = true;
            activity.PerformDestroy();
        }

        public static void FinishAll() => Post(() =>
        {
            foreach (var activity in Activities.AsEnumerable().Reverse().ToList()) FinishNow(activity);
        });

        /// <summary>Hardware back: the top activity handles it.</summary>
        public static void Back() => Post(() => TopActivity?.OnBackPressed());

        /// <summary>Delivers a broadcast to every manifest receiver whose intent filter names its action.</summary>
        public static void SendBroadcast(Intent intent) => Post(() =>
        {
            var receivers = AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToList();
            if (receivers.Count == 0) return;
            EnsureProcess();
            foreach (var type in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application, intent);
        });
    }

    /// <summary>What the system shows over the app: toasts, progress dialogs, alerts, and intents that left the app.</summary>
    public sealed class ScreenState
    {
        readonly object gate = new object();
        readonly List<string> toasts = new List<string>();
        readonly List<string> externals = new List<string>();
        readonly List<string> crashes = new List<string>();
        readonly List<ProgressDialog> dialogs = new List<ProgressDialog>();
        readonly List<Alert> alerts = new List<Alert>();

        public void AddToast(string text) { lock (gate) toasts.Add(text); }
        public void AddExternal(string text) { lock (gate) externals.Add(text); }
        public void AddCrash(Exception e) { lock (gate) crashes.Add(e.GetType().Name + ": " + e.Message); Console.Error.WriteLine(e); }
        public void ShowDialog(ProgressDialog d) { lock (gate) { dialogs.Remove(d); dialogs.Add(d); } }
        public void DismissDialog(ProgressDialog d) { lock (gate) dialogs.Remove(d); }
        /// <summary>The back key cancels the top progress dialog.</summary>
        public void DismissTop()
        {
            ProgressDialog top;
            lock (gate) top = dialogs.LastOrDefault();
            top?.Dismiss();
        }
        public void ShowAlert(Alert alert) { lock (gate) alerts.Add(alert); }
        public void CloseAlert(Alert alert) { lock (gate) alerts.Remove(alert); }

        public IReadOnlyList<string> Dialogs { get { lock (gate) return dialogs.Select(d => d.Message).ToList(); } }
        public Alert TopAlert { get { lock (gate) return alerts.LastOrDefault(); } }

        /// <summary>Toasts since the last call.</summary>
        public IReadOnlyList<string> TakeToasts() => Take(toasts);
        /// <summary>Intents that left the app since the last call.</summary>
        public IReadOnlyList<string> TakeExternals() => Take(externals);
        /// <summary>Exceptions that escaped the main thread since the last call.</summary>
        public IReadOnlyList<string> TakeCrashes() => Take(crashes);

        IReadOnlyList<string> Take(List<string> list)
        {
            lock (gate)
            {
                var copy = list.ToList();
                list.Clear();
                return copy;
            }
        }
    }

    /// <summary>A dialog that waits for one of its buttons (an alert or an action sheet).</summary>
    public sealed class Alert
    {
        readonly Action<string> answer;

        public Alert(string title, string message, IReadOnlyList<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            this.answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Presses a button (main thread).</summary>
        public void Answer(string button)
        {
            Host.Screen.CloseAlert(this);
            answer(button);
        }
    }
}

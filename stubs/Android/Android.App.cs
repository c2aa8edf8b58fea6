// Stand-in for android.app: Activity and Application with their lifecycle, the manifest attributes,
// and ProgressDialog. The lifecycle is driven by Android.StandIn.Host on the main thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : Context
    {
        public Activity() { }

        public virtual Intent Intent { get; set; }
        public Application Application => Host.Application;
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; internal set; }
        /// <summary>Whether this activity is the first of its task (no activity of the app under it).</summary>
        public bool IsTaskRoot => Host.Activities.IndexOf(this) == 0;
        internal bool Destroyed { get; set; }
        internal bool Stopped { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application?.Dispatch(this, (c, a) => c.OnActivityCreated(a, savedInstanceState));
        protected virtual void OnStart() => Application?.Dispatch(this, (c, a) => c.OnActivityStarted(a));
        protected virtual void OnResume() => Application?.Dispatch(this, (c, a) => c.OnActivityResumed(a));
        protected virtual void OnPause() => Application?.Dispatch(this, (c, a) => c.OnActivityPaused(a));
        protected virtual void OnStop() => Application?.Dispatch(this, (c, a) => c.OnActivityStopped(a));
        protected virtual void OnDestroy() => Application?.Dispatch(this, (c, a) => c.OnActivityDestroyed(a));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        /// <summary>Hardware back with nothing else to handle it: the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// Always returns true and changes nothing in this stub, whereas Android applies the
        /// feature to the window and reports whether it is supported.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }

        public virtual void Finish() => Host.Finish(this);

        /// <summary>Finishes this activity and every one below it in its task.</summary>
        public void FinishAffinity() => Host.FinishAll();

        // Entry points for the host (the real framework calls these through Instrumentation).
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : Context
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        internal void Dispatch(Activity activity, Action<IActivityLifecycleCallbacks, Activity> call)
        {
            foreach (var c in callbacks.ToArray()) call(c, activity);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    /// <summary>Declares the actions a receiver or activity answers (a manifest intent-filter).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    /// <summary>A modal spinner with a message; the host keeps those showing for the screen.</summary>
    public class ProgressDialog : Java.Lang.Object
    {
        ProgressDialog(string message) { Message = message; }

        public string Message { get; }

        /// <summary>
        /// The context and title are ignored in this stub, whereas Android's ProgressDialog.show
        /// displays the title above the message.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog(message);
            Host.Screen.ShowDialog(dialog);
            return dialog;
        }

        public void Dismiss() => Host.Screen.DismissDialog(this);
    }
}

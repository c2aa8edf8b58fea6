// Stand-in for android.content: Context, Intent, BroadcastReceiver and their attributes and flags.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName => Host.PackageName;
        public virtual PackageManager PackageManager => Host.PackageManager;

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent);
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The context is ignored and only the class is kept, whereas Android reads the package
        /// name from the context.
        /// </summary>
        public ComponentName(Context context, Type type) { ClassName = type.FullName; Type = type; }
        public string ClassName { get; }
        internal Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly List<string> categories = new List<string>();
        Bundle extras;

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        /// <summary>
        /// A repeated category is added again in this stub, whereas Android stores categories as a
        /// set, so a repeat has no effect.
        /// </summary>
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Bundle Own => extras ??= new Bundle();

        public Intent PutExtra(string name, string value) { Own.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Own.PutInt(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { if (bundle != null) Own.PutAll(bundle); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.Get(name) is bool b ? b : defaultValue;

        public override string ToString() =>
            "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
            + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }
}

namespace Android.Content.Res
{
    // Stand-in placeholder: the namespace is imported by the Android head, no member is used.
    internal sealed class Resources { }
}

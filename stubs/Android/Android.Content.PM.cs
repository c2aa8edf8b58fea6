// Stand-in for android.content.pm: the package manager of the one installed app, and manifest enums.
using System;
using Android.Content;
using Android.StandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class NameNotFoundException : Java.Lang.Exception
    {
        public NameNotFoundException(string name) : base(name) { }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        /// <summary>The launcher activity's intent for the installed app, else null.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Host.PackageName) return null;
            Type launcherType = Host.LauncherType;
            if (launcherType == null) return null;
            // No NEW_TASK flag is added here, unlike Android's launch intent.
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.Component = new ComponentName(null, launcherType);
            return intent;
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            // Only VersionName is set, unlike Android's fuller PackageInfo.
            return new PackageInfo { VersionName = Host.VersionName };
        }
    }
}

// Stand-in for the Android types of Mono.Android (a device): one shared Context; which apps are
// installed comes from PHONE_INSTALLED_APPS, and a started activity raises Context.ActivityStarted.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public static event Action<Intent> ActivityStarted;

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>
        /// Nothing is launched here; the intent only goes to ActivityStarted listeners, whereas
        /// Android starts the matching activity.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            ActivityStarted?.Invoke(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NoUserAction = 0x40000,
        ExcludeFromRecents = 0x800000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly string action;
        readonly Android.Net.Uri data;
        readonly Dictionary<string, bool> extras = new Dictionary<string, bool>();
        ActivityFlags flags;

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.action = action;
            data = uri;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        // e.g. "android.intent.action.VIEW vnd.youtube:abc extras={force_fullscreen=True} flags=NoHistory, NewTask"
        public override string ToString()
        {
            var parts = new List<string>();
            if (action != null)
            {
                parts.Add(action);
            }
            if (data != null)
            {
                parts.Add(data.ToString());
            }
            if (extras.Count > 0)
            {
                parts.Add("extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}");
            }
            if (flags != 0)
            {
                var set = Enum.GetValues<ActivityFlags>().Where(f => flags.HasFlag(f)).OrderByDescending(f => (int)f);
                parts.Add("flags=" + string.Join(", ", set));
            }
            return string.Join(" ", parts);
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        public Android.Content.Intent GetLaunchIntentForPackage(string packageName)
        {
            // Installed apps come from a comma-separated environment variable and the intent
            // returned is empty, whereas Android looks up the package and returns an intent aimed
            // at its launcher activity.
            var installed = (Environment.GetEnvironmentVariable("PHONE_INSTALLED_APPS") ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            return installed.Contains(packageName) ? new Android.Content.Intent() : null;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }
}

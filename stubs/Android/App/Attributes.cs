// Stands in for Android.App.ActivityAttribute / IntentFilterAttribute (manifest entries; nothing reads them here).
using System;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Has fewer properties than Xamarin.Android's ActivityAttribute, which also offers Label, Name
    /// and others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] Categories { get; set; }
    }
}

// Stands in for Android.Content.PM: the manifest enums MainActivity names and the permission results.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): AppInfo, the installed app's name and
// version as the Android package would give them (GALTADOR_APP_NAME / GALTADOR_APP_VERSION override them).
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string Name => Environment.GetEnvironmentVariable("GALTADOR_APP_NAME") is string name && name.Length > 0 ? name : "GaltaDor";

        public static string VersionString => Environment.GetEnvironmentVariable("GALTADOR_APP_VERSION") is string version && version.Length > 0 ? version : "1.0";
    }
}

// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): AppInfo, the installed app's name and
// version as the Android package would give them.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string Name => "GaltaDor";

        public static string VersionString => "1.0";
    }
}

// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Xamarin.Essentials.Phone is not a
// real Essentials type. It is the phone's console: what device features would show is said through Say, what the
// user would pick or type is asked through AskAsync, and the app's private folders lie below DataDirectory.
// The phone (stubs/Host) and the tests set these.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Phone
    {
        /// <summary>Shows a line on the phone (what a device feature would do).</summary>
        public static Action<string> Say = Console.WriteLine;

        /// <summary>Asks the phone's user a question and returns the typed answer.</summary>
        public static Func<string, Task<string>> AskAsync = question =>
        {
            Console.Write(question + " ");
            return Task.FromResult(Console.ReadLine());
        };

        /// <summary>The app's private storage on the phone: GALTADOR_PHONE_DIR, else ~/.galtador-phone.</summary>
        public static string DataDirectory =
            Environment.GetEnvironmentVariable("GALTADOR_PHONE_DIR") is string directory && directory.Length > 0
                ? directory
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galtador-phone");

        /// <summary>The phone's position fix: none (Geolocation then returns null, as on a phone without a fix).</summary>
        public static Location Location;
    }
}

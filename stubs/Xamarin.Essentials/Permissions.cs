// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Permissions. Every permission the app
// asks for is granted on the phone stand-in.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        /// <summary>
        /// In this stub every status is Granted and no dialog is shown. In Essentials the platform
        /// reports the real state, and RequestAsync can prompt the user.
        /// </summary>
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual bool ShouldShowRationale() => false;
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class ContactsWrite : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }
    }
}

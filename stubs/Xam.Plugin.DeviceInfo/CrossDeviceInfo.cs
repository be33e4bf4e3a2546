// Stand-in for Plugin.DeviceInfo's CrossDeviceInfo (package Xam.Plugin.DeviceInfo): the device id, which on Android
// is ANDROID_ID. The phone keeps its ANDROID_ID in its data folder (files/android_id), made on first use.
using System;
using System.IO;
using Xamarin.Essentials;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImpl();
    }

    internal class DeviceInfoImpl : IDeviceInfo
    {
        private readonly object _lock = new object();

        public string Id
        {
            get
            {
                lock (_lock)
                {
                    var file = Path.Combine(FileSystem.AppDataDirectory, "android_id");
                    if (File.Exists(file))
                        return File.ReadAllText(file).Trim();

                    // 16 hex digits, fixed for the device.
                    var id = Guid.NewGuid().ToString("N").Substring(0, 16);
                    File.WriteAllText(file, id);
                    return id;
                }
            }
        }
    }
}

// Stand-in for Plugin.DeviceInfo's CrossDeviceInfo (package Xam.Plugin.DeviceInfo): the device id, made once
// per installation and kept in the phone's data folder (GALTADOR_PHONE_DIR or ~/.galtador-phone).
using System;
using System.IO;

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
        private string _id;

        public string Id
        {
            get
            {
                lock (_lock)
                {
                    if (_id == null)
                    {
                        var folder = Environment.GetEnvironmentVariable("GALTADOR_PHONE_DIR");
                        if (string.IsNullOrEmpty(folder))
                            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galtador-phone");
                        var file = Path.Combine(folder, "device-id");

                        if (File.Exists(file))
                            _id = File.ReadAllText(file).Trim();

                        if (string.IsNullOrEmpty(_id))
                        {
                            _id = Guid.NewGuid().ToString("N").Substring(0, 16);
                            Directory.CreateDirectory(folder);
                            File.WriteAllText(file, _id);
                        }
                    }
                    return _id;
                }
            }
        }
    }
}

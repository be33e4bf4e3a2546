// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): FileSystem (the app's private folders,
// below Phone.DataDirectory as Android's files/ and cache/), the file classes, and MediaPicker, which asks the
// phone's user for the path of an image file (an empty answer cancels, as closing the camera or gallery does).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, "cache")).FullName;

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Phone.DataDirectory, "files")).FullName;
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
            AskForImageAsync(options?.Title ?? "[gallery] path of the photo to pick (empty = cancel):");

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) =>
            AskForImageAsync(options?.Title ?? "[camera] path of the picture to take (empty = cancel):");

        private static async Task<FileResult> AskForImageAsync(string question)
        {
            string path = (await Phone.AskAsync(question))?.Trim();
            return string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }
}

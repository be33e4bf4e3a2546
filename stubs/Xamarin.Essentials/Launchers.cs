// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Browser, Launcher, Share, Email,
// PhoneDialer, Map and Vibration. The phone has no other apps: each says what it would open or do through Phone.Say.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));

            Phone.Say($"[browser{(launchMode == BrowserLaunchMode.External ? ", external" : string.Empty)}] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));

            Phone.Say($"[open] {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            Phone.Say($"[open file] {request.File.FullPath}{(string.IsNullOrEmpty(request.Title) ? string.Empty : " (" + request.Title + ")")}");
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }

        public ReadOnlyFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(string text, string title)
        {
            Phone.Say($"[share{(string.IsNullOrEmpty(title) ? string.Empty : ": " + title)}] {text}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to) =>
            ComposeAsync(new EmailMessage { Subject = subject, Body = body, To = new List<string>(to ?? new string[0]) });

        /// <summary>
        /// This stub makes no support check. Essentials throws FeatureNotSupportedException where
        /// the device cannot compose e-mail.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            Phone.Say($"[e-mail] to: {string.Join(", ", message?.To ?? new List<string>())}; subject: {message?.Subject}{Environment.NewLine}{message?.Body}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// This stub only rejects an empty number. Essentials also throws
        /// FeatureNotSupportedException on a device that cannot dial.
        /// </summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));

            Phone.Say($"[dialer] {number}");
        }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            Phone.Say(string.Format(CultureInfo.InvariantCulture, "[map] navigate to {0}, {1}", location.Latitude, location.Longitude));
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            Phone.Say(string.Format(CultureInfo.InvariantCulture, "[vibrate] {0} ms", duration));
        }
    }
}

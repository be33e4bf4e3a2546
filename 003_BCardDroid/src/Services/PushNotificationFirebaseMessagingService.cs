/*
 * Receives Firebase Cloud Messaging events for the app. OnNewToken stores the new token and
 * refreshes the notification hub registration. OnMessageReceived reads id, title, body and tag
 * from the message's data payload into an AndroidNotification. SendNotification shows it in the
 * system tray with a tap action that opens MainActivity. The services are resolved lazily on first
 * use and cached in fields. Failures in each step are routed to ExceptionHandler instead of
 * escaping to Firebase.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.AppCompat;
using Firebase.Messaging;
using System;
using System.Linq;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Exceptions;

namespace BCard.Droid.Services
{
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushNotificationFirebaseMessagingService : FirebaseMessagingService
    {
        private IPushNotificationActionService _notificationActionService;
        private IAzureNotificationDeviceInstallationService _notificationRegistrationService;
        private IDeviceInstallationService _deviceInstallationService;

        // Resolved on first access and cached; the third service comes from ServiceContainer, not
        // ViewModelLocator.
        private IPushNotificationActionService NotificationActionService => _notificationActionService ?? (_notificationActionService = ViewModelLocator.Resolve<IPushNotificationActionService>());
        private IAzureNotificationDeviceInstallationService NotificationRegistrationService => _notificationRegistrationService ?? (_notificationRegistrationService = ViewModelLocator.Resolve<IAzureNotificationDeviceInstallationService>());
        private IDeviceInstallationService DeviceInstallationService => _deviceInstallationService ?? (_deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>());

        // The token is stored before the refresh starts. The refresh is not awaited, and a fault
        // is handled inside the continuation, not by this caller.
        public override void OnNewToken(string token)
        {
            DeviceInstallationService.Token = token;

            // Only a fault is handled; a successful or cancelled refresh is ignored.
            NotificationRegistrationService.RefreshRegistrationAsync().ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    ExceptionHandler.HandleException(task.Exception);
                }
            });
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                Log.Debug("AzureNotification", "From: " + message.From);

                var notification = new AndroidNotification();
                try
                {

                    // A missing key makes FirstOrDefault return a default pair, so that value is
                    // null and is not an error.
                    var messageData = message.Data.ToList();
                    var id = messageData.Where(x => x.Key == "id").FirstOrDefault().Value;
                    var title = messageData.Where(x => x.Key == "title").FirstOrDefault().Value;
                    var body = messageData.Where(x => x.Key == "body").FirstOrDefault().Value;
                    var tag = messageData.Where(x => x.Key == "tag").FirstOrDefault().Value;
                    // Id stays 0 when missing, empty or non-numeric; Title, Body and Tag are still set.
                    if (id is not null && id.Length > 0)
                    {
                        notification.Id = Int32.TryParse(id, out var parsedId) ? parsedId : 0;
                    }
                    // A missing title or body replaces the empty-string default with null.
                    notification.Title = title;
                    notification.Body = body;
                    notification.Tag = tag;
                }
                catch (Exception ex)
                {
                    
                }

                // A non-empty body means the parsed notification is shown.
                if (notification.Body is not null && notification.Body.Length > 0)
                {
                    Log.Debug("AzureNotification", $"Notification Message Body: {notification.Body}");

                    SendNotification(notification);
                }
                else
                {
                    // Otherwise the first payload value becomes the body, with Id 0 and an empty
                    // tag. An empty payload makes First throw, which the outer catch handles.
                    SendNotification(new AndroidNotification { Body = message.Data.Values.First() });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void SendNotification(AndroidNotification notification)
        {
            try
            {
                var intent = new Intent(this, typeof(MainActivity));
                // The id travels as a string, so MainActivity receives "0" when none was given.
                intent.PutExtra("id", notification.Id.ToString());
                intent.PutExtra("tag", notification.Tag ?? string.Empty);
                // ClearTop reuses a running MainActivity and removes activities above it instead
                // of stacking a new copy.
                intent.AddFlags(ActivityFlags.ClearTop);

                // From Android 12 (S) on, a PendingIntent must declare its mutability, so Mutable
                // is added there. Older versions use UpdateCurrent alone.
                PendingIntentFlags intentFlags = Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable : PendingIntentFlags.UpdateCurrent;
                // The alert's id is the request code, so each id keeps its own PendingIntent and
                // UpdateCurrent only overwrites the extras of an alert with the same id.
                var pendingIntent = PendingIntent.GetActivity(this, notification.Id, intent, intentFlags);

                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                var notificationBuilder = new Notification.Builder(this, "zentador-alerts")
                    .SetSmallIcon(Resource.Drawable.zentador_notification_icon)
                    .SetContentTitle(notification.Title)
                    .SetContentText(notification.Body)
                    .SetStyle(new Notification.BigTextStyle()
                         .SetBigContentTitle(notification.Title)
                         .BigText(notification.Body))
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetShowWhen(true);
                
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // The channel is only looked up, not created here. The id is set again only if
                    // the channel already exists.
                    var channel = notificationManager.GetNotificationChannel("zentador-alerts");
                    if(channel != null)
                    {
                        notificationBuilder.SetChannelId(channel.Id);
                    }
                }

                // Alerts with the same tag and id replace each other, so every fallback alert (Id
                // 0, empty tag) overwrites the previous one.
                notificationManager.Notify(notification.Tag, notification.Id, notificationBuilder.Build());
            } catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }

    /// <summary>
    /// Payload fields read from a data message. Strings start empty and Id starts at 0, so a partly
    /// parsed message still has values.
    /// </summary>
    public class AndroidNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Tag { get; set; }
        public int Id { get; set; }
        public AndroidNotification()
        {
            Title = string.Empty;
            Body = string.Empty;
            Tag = string.Empty;
            Id = 0;
        }
    }
}

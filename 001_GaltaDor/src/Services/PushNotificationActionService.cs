using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaDor.Models;
using GaltaDor.ViewModels;

namespace GaltaDor.Services
{
    public class PushNotificationActionService : IPushNotificationActionService, INotificationActionService
    {
        /// <summary>
        /// Raised when an action is triggered.
        /// </summary>
        public event EventHandler<MobileNotification> ActionTriggered = async (sender, notification) =>
        {
            // Default handler opens the alert detail page for the notification's ID. Errors from
            // resolving the navigation service or from the navigation are handled here and do not
            // reach TriggerAction.
            try
            {
                var navigationService = ViewModelLocator.Resolve<INavigationService>();
                await navigationService.NavigateToAsync<AlertDetailViewModel>(notification.MobileNotificationID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        };

        /// <summary>
        /// Performs the action for a notification received from the OS.
        /// </summary>
        public void TriggerAction(MobileNotification notification)
        {
            // Handlers are invoked one by one so that a failing subscriber does not stop the rest.
            // All failures are rethrown together at the end.
            List<Exception> exceptions = new List<Exception>();
            foreach (var s in ActionTriggered?.GetInvocationList())
            {
                try
                {
                    s.DynamicInvoke(this, notification);
                }
                catch(Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }
        }
    }
}

/*
 * Adds an ActionTriggered event, whose argument is a MobileNotification, to the notification
 * action contract.
 */
using System;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IPushNotificationActionService : INotificationActionService
    {
        event EventHandler<MobileNotification> ActionTriggered;
    }
}

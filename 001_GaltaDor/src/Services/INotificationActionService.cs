/*
 * A single method triggers an action for a given MobileNotification.
 */
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface INotificationActionService
    {
        void TriggerAction(MobileNotification notification);
    }
}

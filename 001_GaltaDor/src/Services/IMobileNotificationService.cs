/*
 * A notification inbox: paged reads using skip and take, fetching one notification by ID, marking
 * one detail or all as read, and counting unread items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IMobileNotificationService
    {
        Task<List<MobileNotification>> GetInboxLiveAsync(int skip, int take = 0);

        Task<bool> UpdateReadLiveAsync(int mobileNotificationDetailID);

        Task<MobileNotification> GetItemLiveAsync(int mobileNotificationID);

        Task<int> GetUnreadCount();

        Task<int> MarkAllAsRead();
    }
}

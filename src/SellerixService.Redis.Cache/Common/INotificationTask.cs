/*
 * Read-only shape of a notification task: id, status, optional byte filter, optional StartAt and
 * ExpireAt, an UpdateAt stamp, type, and reward, title and message maps, plus an Init method.
 */
using Sellerix.Notification.Common.Types;
using System.Collections.Generic;

namespace Sellerix.Notification.Common.Interfaces
{
    public interface INotificationTask
    {
        long Id { get; }
        TaskStatusType StatusType { get; }
        byte[] Filter { get; }
        int? StartAt { get; }
        int? ExpireAt { get; }
        int UpdateAt { get; }
        NotificationType Type { get; }
        Dictionary<int, int> RewardDictionary { get; }
        Dictionary<byte, string> TitleDictionary { get; }
        Dictionary<byte, string> MessageDictionary { get; }

        void Init();
    }
}

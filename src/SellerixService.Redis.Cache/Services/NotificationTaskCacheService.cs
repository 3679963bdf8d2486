/*
 * Writes notification tasks into the shared NotificationTaskCache through a Redis database handle,
 * then records the largest UpdateAt seen as the cache version. UpdateCache applies a batch one
 * task at a time, and ResetCache converts a whole dictionary and hands it over in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StackExchange.Redis;
using Sellerix.Notification.Common.Interfaces;
using Sellerix.Notification.Common.Types;

namespace Sellerix.Notification.RCAL.Services {
    public static class NotificationTaskCacheService
    {
        public static bool UpdateCache(IList<INotificationTask> notificationTasks, out int count, IDatabase cacheClient, int lastCacheUpdate)
        {
            count = 0;
            
            // An empty batch returns false with count 0 and leaves the stored version unchanged.
            if(notificationTasks.Count == 0)
                return false;

            int maxUpdateAt = lastCacheUpdate;

            foreach (var notificationTask in notificationTasks)
            {
                // Statuses other than these three make no cache call, but they still add to count
                // and to maxUpdateAt.
                switch (notificationTask.StatusType)
                {
                    case TaskStatusType.INACTIVE:
                    case TaskStatusType.ACTIVE:
                        notificationTask.Init();
                        // A failed write returns at once, so count holds only the earlier tasks
                        // and SetVersion is skipped.
                        if (!NotificationTaskCache.Instance.TryUpdate(notificationTask.Id, new NotificationCache(notificationTask), cacheClient))
                            return false;
                        break;
                    case TaskStatusType.DELETED:
                        if(!NotificationTaskCache.Instance.Remove(notificationTask.Id, cacheClient, true))
                            return false;
                        break;
                }

                count++;
                // With lastCacheUpdate 100 and UpdateAt values 90 and 120, the version becomes
                // 120; it never falls below lastCacheUpdate.
                maxUpdateAt = Math.Max(maxUpdateAt, notificationTask.UpdateAt);
            }
            
            NotificationTaskCache.Instance.SetVersion(cacheClient, maxUpdateAt);
            return true;
        }
        
        public static bool ResetCache(Dictionary<long, INotificationTask> notificationTaskDictionary, IDatabase cacheClient, out int count)
        {
            // Starts at 0, so an empty dictionary passes version 0 along with an empty map.
            int updateAt = 0;
            foreach (var item in notificationTaskDictionary)
            {
                item.Value.Init();
                
                updateAt = Math.Max(updateAt, item.Value.UpdateAt);
            }

            var activeNotificationTaskCaches = notificationTaskDictionary.ToDictionary(x => x.Key, x => new NotificationCache(x.Value));
            return NotificationTaskCache.Instance.TryUpdate(activeNotificationTaskCaches, cacheClient, updateAt, out count);
        }
    }
}

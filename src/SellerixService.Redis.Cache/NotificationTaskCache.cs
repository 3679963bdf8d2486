/*
 * Defines the cached form of a notification task and one shared cache object that stores these
 * forms by long id. NotificationTaskCache takes its storage behaviour from BaseCache and adds only
 * the byte key 5 and a lazily created shared instance. NotificationCache copies every field of an
 * INotificationTask, either from separate values or from another task. Each member is marked as a
 * required data member with a fixed order from 0 to 9, so serializers see a stable layout.
 */
using Sellerix.Notification.Common.Interfaces;
using Sellerix.Notification.Common.Types;
using Sellerix.Redis.Cache;
using Sellerix.Types.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sellerix.Notification.RCAL
{
    public class NotificationTaskCache:BaseCache<long, NotificationCache>
    {
        /// <summary>
        /// Locks only the first creation of _instance; once the field is set, reads of Instance
        /// skip the lock.
        /// </summary>
        static object _lockObject = new object();

        private static NotificationTaskCache _instance;
        /// <summary>
        /// Supplies the byte key that BaseCache requires; this cache returns 5.
        /// </summary>
        protected override byte Key => 5;

        public static NotificationTaskCache Instance
        {
            get
            {
                // Double-checked creation: the outer test avoids taking the lock on every read,
                // and the inner test under the lock stops two threads that both saw null from each
                // building an instance.
                if (_instance == null)
                {
                    lock (_lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new NotificationTaskCache();
                        }
                    }
                }
                return _instance;
            }
        }

        public NotificationTaskCache()
        {
        }
    }

    [Serializable]
    public class NotificationCache: INotificationTask, IBaseDTO
    {
        [DataMember(Order = 0, IsRequired = true)]
        public long Id {get;set;}
        
        [DataMember(Order = 1, IsRequired = true)]
        public TaskStatusType StatusType {get;set;}
        
        [DataMember(Order = 2, IsRequired = true)]
        public byte[] Filter {get;set;}

        [DataMember(Order = 3, IsRequired = true)]
        public int? StartAt {get;set;}
        
        [DataMember(Order = 4, IsRequired = true)]
        public int? ExpireAt {get;set;}

        [DataMember(Order = 5, IsRequired = true)]
        public int UpdateAt {get;set;}

        [DataMember(Order = 6, IsRequired = true)]
        public NotificationType Type {get;set;}

        [DataMember(Order = 7, IsRequired = true)]
        public Dictionary<int, int> RewardDictionary { get; set; }

        /// <summary>
        /// Get-only, so only a constructor can assign it; the parameterless constructor leaves it
        /// null.
        /// </summary>
        [DataMember(Order = 8, IsRequired = true)]
        public Dictionary<byte, string> TitleDictionary { get; }
        
        [DataMember(Order = 9, IsRequired = true)]
        public Dictionary<byte, string> MessageDictionary { get; }
        

        

        public void Init()
        {
        }

        public NotificationCache()
        {
            
        }

        public NotificationCache(long id, TaskStatusType statusType, byte[] filter, int? startAt, int? expireAt, int updateAt, NotificationType type, Dictionary<int, int> rewardDictionary, Dictionary<byte, string> titleDictionary, Dictionary<byte, string> messageDictionary)
        {
            Id = id;
            StatusType = statusType;
            Filter = filter;
            StartAt = startAt;
            ExpireAt = expireAt;
            UpdateAt = updateAt;
            Type = type;
            RewardDictionary = rewardDictionary;
            TitleDictionary = titleDictionary;
            MessageDictionary = messageDictionary;

        }

        /// <summary>
        /// Copies references, not contents: Filter and the three dictionaries are shared with the
        /// source task, so later changes to them show in both objects. A null task throws
        /// NullReferenceException on the first read.
        /// </summary>
        public NotificationCache(INotificationTask notificationTask)
        {
            Id = notificationTask.Id;
            StatusType = notificationTask.StatusType;
            Filter = notificationTask.Filter;
            StartAt = notificationTask.StartAt;
            ExpireAt = notificationTask.ExpireAt;
            UpdateAt = notificationTask.UpdateAt;
            Type = notificationTask.Type;
            RewardDictionary = notificationTask.RewardDictionary;
            TitleDictionary = notificationTask.TitleDictionary;
            MessageDictionary = notificationTask.MessageDictionary;
        }
    }
}

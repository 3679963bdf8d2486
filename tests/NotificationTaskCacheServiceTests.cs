/*
 * Integration tests that call NotificationTaskCacheService against a live Redis on localhost and
 * read the results back directly: the hash under the one-byte key 5, deserialized into
 * NotificationCache, and the string "version:5". All tests share one static client and those two
 * keys. Only the first test clears the hash, so the reset test's exact key check relies on the
 * service dropping stale fields.
 */
using Sellerix.Notification.Common.Interfaces;
using Sellerix.Notification.Common.Types;
using Sellerix.Notification.RCAL.Services;
using StackExchange.Redis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Xunit;

namespace Sellerix.Notification.RCAL.Tests
{
    public class NotificationTaskCacheServiceTests
    {
        static readonly IDatabase _cacheClient = ConnectionMultiplexer.Connect("localhost").GetDatabase();
        static readonly RedisKey _hashKey = new byte[] { 5 };

        /// <summary>
        /// Only id, status and the sixth argument vary; title and message embed the id so that
        /// round-tripped entries can be told apart.
        /// </summary>
        static NotificationCache Task(long id, TaskStatusType statusType, int updateAt)
        {
            return new NotificationCache(id, statusType, new byte[] { 7, 8 }, 10, null, updateAt, default, new Dictionary<int, int> { [1] = 50 },
                new Dictionary<byte, string> { [0] = "title " + id }, new Dictionary<byte, string> { [1] = "message " + id });
        }

        /// <summary>
        /// Field names are parsed to long and each value is read as JSON, so any field still
        /// holding plain text such as "cached" makes this throw.
        /// </summary>
        static Dictionary<long, NotificationCache> Cached()
        {
            var serializer = new DataContractJsonSerializer(typeof(NotificationCache));
            return _cacheClient.HashGetAll(_hashKey).ToDictionary(x => (long)x.Name,
                x => (NotificationCache)serializer.ReadObject(new MemoryStream((byte[])x.Value)));
        }

        [Fact]
        public void UpdateCache_WritesActiveAndInactiveTasks_RemovesDeletedOnes_AndSetsVersion()
        {
            _cacheClient.KeyDelete(_hashKey);
            // Seeds a non-JSON field for id 3 so the deleted task has an entry to remove.
            _cacheClient.HashSet(_hashKey, 3, "cached");
            var tasks = new List<INotificationTask> { Task(1, TaskStatusType.ACTIVE, 30), Task(2, TaskStatusType.INACTIVE, 40), Task(3, TaskStatusType.DELETED, 20) };

            Assert.True(NotificationTaskCacheService.UpdateCache(tasks, out var count, _cacheClient, 25));

            // The deleted task counts as handled, so the count is 3, not 2.
            Assert.Equal(3, count);
            var cached = Cached();
            Assert.Equal(new long[] { 1, 2 }, cached.Keys.OrderBy(x => x));
            Assert.Equivalent(tasks[0], cached[1], true);
            Assert.Equivalent(tasks[1], cached[2], true);
            // 40 is the highest of the tasks' 30, 40 and 20, and above the 25 passed in.
            Assert.Equal(40, (int)_cacheClient.StringGet("version:5"));
        }

        [Fact]
        public void ResetCache_ReplacesAllEntriesAndSetsVersion()
        {
            // Stale field 9 is left from setup; the exact key check below shows the reset dropped
            // it.
            _cacheClient.HashSet(_hashKey, 9, "cached");
            var tasks = new Dictionary<long, INotificationTask> { [1] = Task(1, TaskStatusType.ACTIVE, 15), [2] = Task(2, TaskStatusType.INACTIVE, 12) };

            Assert.True(NotificationTaskCacheService.ResetCache(tasks, _cacheClient, out var count));

            Assert.Equal(2, count);
            var cached = Cached();
            Assert.Equal(new long[] { 1, 2 }, cached.Keys.OrderBy(x => x));
            Assert.Equivalent(tasks[1], cached[1], true);
            Assert.Equal(15, (int)_cacheClient.StringGet("version:5"));
        }

        [Fact]
        public void UpdateCache_ReturnsFalseForAnEmptyBatch()
        {
            Assert.False(NotificationTaskCacheService.UpdateCache(new List<INotificationTask>(), out var count, _cacheClient, 0));
            Assert.Equal(0, count);
        }

        [Fact]
        public void UpdateCache_TakesADeletedTaskThatWasNeverCached_AndKeepsAHigherLastCacheUpdate()
        {
            // Task 404 was never cached yet still counts, and its 5 does not lower the version
            // below the 50 passed in.
            Assert.True(NotificationTaskCacheService.UpdateCache(new List<INotificationTask> { Task(404, TaskStatusType.DELETED, 5) }, out var count, _cacheClient, 50));
            Assert.Equal(1, count);
            Assert.Equal(50, (int)_cacheClient.StringGet("version:5"));
        }

        [Fact]
        public void UpdateCache_ReturnsFalseWhenRedisCannotBeReached()
        {
            // Port 1 with abortConnect=false lets Connect return instead of throwing, and the 200
            // ms timeouts keep the failing call short.
            var unreachable = ConnectionMultiplexer.Connect("localhost:1,abortConnect=false,connectTimeout=200,syncTimeout=200").GetDatabase();
            Assert.False(NotificationTaskCacheService.UpdateCache(new List<INotificationTask> { Task(1, TaskStatusType.ACTIVE, 1) }, out _, unreachable, 0));
        }
    }
}

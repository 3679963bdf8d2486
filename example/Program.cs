/*
 * Connects to Redis and passes three sample tasks (active, inactive and deleted) to
 * NotificationTaskCacheService.UpdateCache with 100 as the last argument. It then prints the
 * result, the handled count, every field of the hash under the one-byte key 5, and the value of
 * "version:5".
 */
using Sellerix.Notification.Common.Interfaces;
using Sellerix.Notification.Common.Types;
using Sellerix.Notification.RCAL;
using Sellerix.Notification.RCAL.Services;
using StackExchange.Redis;
using System;
using System.Collections.Generic;

// The first command-line argument is the connection string when given; otherwise "localhost" is
// used.
var cacheClient = ConnectionMultiplexer.Connect(args.Length > 0 ? args[0] : "localhost").GetDatabase();
var tasks = new List<INotificationTask>
{
    new NotificationCache(1, TaskStatusType.ACTIVE, new byte[] { 1 }, null, 2000, 110, default, new Dictionary<int, int> { [1] = 50 }, new Dictionary<byte, string> { [0] = "Sale" }, new Dictionary<byte, string> { [0] = "Half price today" }),
    new NotificationCache(2, TaskStatusType.INACTIVE, null, 1000, null, 120, default, null, null, null),
    new NotificationCache(3, TaskStatusType.DELETED, null, null, null, 130, default, null, null, null),
};
var updated = NotificationTaskCacheService.UpdateCache(tasks, out var count, cacheClient, 100);
Console.WriteLine($"updated: {updated}, tasks handled: {count}");
foreach (var entry in cacheClient.HashGetAll(new byte[] { 5 }))
    Console.WriteLine($"entry {entry.Name}: {entry.Value}");
Console.WriteLine($"version: {cacheClient.StringGet("version:5")}");

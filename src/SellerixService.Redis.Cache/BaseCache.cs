/*
 * Keeps a cache of values in Redis, each serialized to JSON bytes by one serializer that is shared
 * per closed generic type. Single entries are written or removed in place. The bulk overload
 * replaces the whole hash and sets the version in one MULTI/EXEC transaction. A RedisException
 * becomes a false result everywhere except SetVersion, which lets it propagate.
 */
using StackExchange.Redis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace Sellerix.Redis.Cache
{
    // One Redis hash per cache under the single byte Key (field: id, value: the entry as JSON),
    // and the cache's version under "version:{Key}".
    public abstract class BaseCache<TKey, TValue>
    {
        static readonly DataContractJsonSerializer _serializer = new DataContractJsonSerializer(typeof(TValue));

        protected abstract byte Key { get; }

        /// <summary>
        /// A binary key made of the single byte, e.g. Key 5 gives the one-byte key {5}.
        /// </summary>
        RedisKey HashKey => new[] { Key };

        /// <summary>
        /// The byte is appended as decimal text, e.g. Key 5 gives "version:5".
        /// </summary>
        RedisKey VersionKey => "version:" + Key;

        static RedisValue Serialize(TValue value)
        {
            using (var stream = new MemoryStream())
            {
                _serializer.WriteObject(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Overwrites any existing field for the id and leaves the version alone; exceptions other
        /// than RedisException reach the caller.
        /// </summary>
        public bool TryUpdate(TKey id, TValue value, IDatabase cacheClient)
        {
            try
            {
                cacheClient.HashSet(HashKey, id.ToString(), Serialize(value));
                return true;
            }
            catch (RedisException)
            {
                return false;
            }
        }

        /// <summary>
        /// The three queued calls only buffer commands, and nothing reaches Redis until Execute.
        /// The delete comes first so that fields absent from values are dropped, e.g. keys 1 and 2
        /// leave exactly fields "1" and "2" and count 2. On any failure count stays 0.
        /// </summary>
        public bool TryUpdate(Dictionary<TKey, TValue> values, IDatabase cacheClient, int version, out int count)
        {
            count = 0;
            var transaction = cacheClient.CreateTransaction();
            transaction.KeyDeleteAsync(HashKey);
            transaction.HashSetAsync(HashKey, values.Select(x => new HashEntry(x.Key.ToString(), Serialize(x.Value))).ToArray());
            transaction.StringSetAsync(VersionKey, version);
            try
            {
                if (!transaction.Execute())
                    return false;
            }
            catch (RedisException)
            {
                return false;
            }
            count = values.Count;
            return true;
        }

        /// <summary>
        /// HashDelete runs even when ignoreMissing is true; the flag only turns a missing field
        /// into success, not a RedisException.
        /// </summary>
        public bool Remove(TKey id, IDatabase cacheClient, bool ignoreMissing)
        {
            try
            {
                return cacheClient.HashDelete(HashKey, id.ToString()) || ignoreMissing;
            }
            catch (RedisException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs outside any transaction and outside a try, so a RedisException reaches the caller.
        /// </summary>
        public void SetVersion(IDatabase cacheClient, int version)
        {
            cacheClient.StringSet(VersionKey, version);
        }
    }
}

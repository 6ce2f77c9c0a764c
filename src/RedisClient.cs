/*
 * Wraps one lazily opened Redis connection and stores typed objects as JSON strings in Redis hash
 * fields. The constructor captures the connection string, but Connect runs only on the first read
 * of Connection, which each hash method does. Every method checks IsConnected first, returns
 * default or false when not connected, and logs any exception instead of throwing it.
 */
using System;
using System.Collections.Generic;
using StackExchange.Redis;
using Newtonsoft.Json;

namespace RestBL.Common
{
    public class RedisClient
    {
        /// <summary>
        /// Lazy uses its default thread-safe mode, so Connect runs at most once even under
        /// concurrent first calls; if Connect throws, Lazy caches the exception and rethrows it on
        /// every later read, which each method's catch then logs.
        /// </summary>
        private Lazy<ConnectionMultiplexer> lazyConnection;

        /// <summary>
        /// Initialize Redis Connection.
        /// </summary>
        /// <param name="strRedisConnString">Redis connection string</param>
        public RedisClient(string strRedisConnString)
        {
            // Only creating the Lazy is guarded here; connection failures surface later inside the
            // hash methods.
            try
            {
                lazyConnection = new Lazy<ConnectionMultiplexer>(delegate()
                {
                    return ConnectionMultiplexer.Connect(strRedisConnString);
                });
            }
            catch (Exception e)
            {
                FT.GenericBL.ErrorLog.WriteLog("RedisStore.cs", "RedisStore", FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }
        }

        /// <summary>
        /// Redis ConnectionMultiplexer
        /// </summary>
        public ConnectionMultiplexer Connection
        {
            get
            {
                return this.lazyConnection.Value;
            }
        }

        /// <summary>
        /// Hash Get Action
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="szHashKey"></param>
        /// <param name="szHashField"></param>
        /// <returns></returns>
        public T HashGet<T>(string szHashKey, string szHashField)
        {
            T retVal = default(T);

            try
            {
                if (this.Connection.IsConnected)
                {
                    RedisValue value = this.Connection.GetDatabase().HashGet(szHashKey.Trim(), szHashField);

                    // A missing field reads as a null value, so it and an empty string both give
                    // default(T), which is null for reference types.
                    retVal = string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value);
                }
            }
            catch (Exception e)
            {
                FT.GenericBL.ErrorLog.WriteLog("RedisConnectorHelper.cs", "HashGet " + szHashKey, FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }

            return retVal;
        }

        public bool HashDelete(string szHashKey, string szHashField)
        {
            bool retVal = false;

            try
            {
                // True only when the field existed and was removed.
                if (this.Connection.IsConnected)
                    retVal = this.Connection.GetDatabase().HashDelete(szHashKey.Trim(), szHashField);
            }
            catch (Exception e)
            {
                FT.GenericBL.ErrorLog.WriteLog("RedisConnectorHelper.cs", "HashDelete " + szHashKey, FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }

            return retVal;
        }

        /// <summary>
        /// Add / Insert a value into Redis.
        /// </summary>
        /// <param name="szHashKey"></param>
        /// <param name="szField"></param>
        /// <param name="item"></param>
        public bool HashSet<T>(string szHashKey, string szField, T item)
        {
            bool retValue = false;

            try
            {
                if (this.Connection.IsConnected)
                {
                    // Serialized with default Json.NET settings, which HashGet mirrors when
                    // deserializing; StackExchange.Redis HashSet returns true only when the field
                    // is new, so overwriting an existing entry also gives false.
                    string serializedItem = JsonConvert.SerializeObject(item);                    
                    // The hash key is trimmed here as in HashGet and HashDelete.
                    retValue = this.Connection.GetDatabase().HashSet(szHashKey.Trim(), szField, serializedItem);
                }
            }
            catch (Exception e)
            {
                FT.GenericBL.ErrorLog.WriteLog("RedisStore.cs", "HashSet" + szHashKey, FT.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);                
            }

            return retValue;
        }
    }
}

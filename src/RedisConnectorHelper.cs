// Description : Redis related Operations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StackExchange.Redis;
using FT.GenericBL;

namespace RestBL.Common
{
    /// <summary>
    /// Static read helpers over one shared connection to the Redis server named by
    /// FINALYTICS_REDIS_CONNECTION_STRING; none of them write. Each checks IsConnected, returns an
    /// empty or null result when disconnected, and logs errors rather than rethrowing them.
    /// </summary>
    public class RedisConnectorHelper
    {
        #region cashec Connection Methods
        /// <summary>
        /// Shared by every call in the process; the connection string is read once, in the static
        /// constructor.
        /// </summary>
        static Lazy<ConnectionMultiplexer> AnalyticslazyConnection;

        /// <summary>
        /// If reading the setting throws, the field stays null, and every later read of
        /// AnalyticsConnection throws NullReferenceException, which each method's catch logs.
        /// </summary>
        static RedisConnectorHelper()
        {
            try
            {

                string strRedisConnString = ConfigManager.FINALYTICS_REDIS_CONNECTION_STRING;

                AnalyticslazyConnection = new Lazy<ConnectionMultiplexer>(delegate ()
                {
                    return ConnectionMultiplexer.Connect(strRedisConnString);
                });
            }
            catch (Exception e)
            {
                ErrorLog.WriteLog("RedisConnectorHelper.cs", "RedisConnectorHelper", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }
        }

        /// <summary>
        /// Redis ConnectionMultiplexer
        /// </summary>
        public static ConnectionMultiplexer AnalyticsConnection
        {
            get
            {
                // The first read opens the connection and may block while connecting; a failed
                // Connect is cached by Lazy and rethrown on each read.
                return AnalyticslazyConnection.Value;
            }
        }

        /// <summary>
        /// Method to get data for the key passed
        /// </summary>
        /// <param name="strRedisKey">Key to get data</param>
        /// <returns>Data for the key passed</returns>
        public static string GetData(string strRedisKey)
        {
            // Returns "" when the key is missing, the value is empty, the connection is down or an
            // error occurs, so callers cannot tell these cases apart.
            string strData = string.Empty;

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    IDatabase cache = AnalyticsConnection.GetDatabase();
                    // A missing key casts to a null string, which the check below turns into "".
                    strData = (string)cache.StringGet(strRedisKey);

                    if (String.IsNullOrEmpty(strData))
                        strData = "";
                }

            } 
            catch (Exception e)
            {
                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetData " + strRedisKey, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, e);
            }

            return strData;
        }

        /// <summary>
        /// Gives the same results as GetData(string) but awaits the read; the IsConnected check and
        /// a first connect still run synchronously.
        /// </summary>
        public static async Task<string> GetDataAsync(string strRedisKey)
        {
            string strData = string.Empty;

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    IDatabase cache = AnalyticsConnection.GetDatabase();
                    strData = (string)await cache.StringGetAsync(strRedisKey);

                    if (String.IsNullOrEmpty(strData))
                        strData = "";
                }

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetDataAsync " + strRedisKey, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            return strData;
        }

        /// <summary>
        /// Method to Get Data for the keys passed as RedisValue
        /// </summary>
        /// <param name="redisKeys">Keys to get data</param>
        /// <returns>Data for the keys passed</returns>
        public static RedisValue[] GetData(RedisKey[] redisKeys)
        {
            // Null when disconnected or on error; otherwise one value per key in key order, with
            // IsNull set for missing keys.
            RedisValue[] value = null;

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    IDatabase cache = AnalyticsConnection.GetDatabase();
                    value = cache.StringGet(redisKeys);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetData redisKeys", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            return value;
        }

        public static RedisValue[] GetHashData(string key, RedisValue[] redisKeys)
        {
            RedisValue[] value = null;

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    IDatabase cache = AnalyticsConnection.GetDatabase();
                    // Reads several fields of one hash in a single call; results follow the order
                    // of redisKeys, with null values for absent fields.
                    value = cache.HashGet(key, redisKeys);

                }
            }
            catch (Exception ex)
            {

                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetHashData " + key, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);

            }

            return value;
        }

        public static RedisValue[] GetSortedData(string key)
        {
            RedisValue[] value = null;

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    IDatabase cache = AnalyticsConnection.GetDatabase();
                    // With no score bounds, this returns every member of the sorted set, lowest
                    // score first.
                    value = cache.SortedSetRangeByScore(key);
                }
            }
            catch (Exception ex)
            {

                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetSortedData " + key, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);

            }

            return value;
        }

        /// <summary>
        /// Gets the sorted set redis keys
        /// </summary>
        /// <param name="strRequest">Request type</param>
        /// <returns>An array of redis keys</returns>
        public static RedisValue[] GetKeysScrips(string strRequest)
        {
            // The result is a one-element array holding the fixed key below.
            List<RedisValue> lstrRedisKeys = new List<RedisValue>();
            try
            {
                string strRedisKey = "1|22";    //SORTED SET per exchange for 22= trigger color
                lstrRedisKeys.Add(strRedisKey);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("DataFetcher.cs", "GetKeysScrips", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            RedisValue[] arrKeys = lstrRedisKeys.ToArray();
            return arrKeys;
        }

        public static async Task<RedisValue[]> GetDataOnKeyList(string[] redisKeys)
        {
            // Pre-sized with default (null) values so callers get an array as long as redisKeys
            // even when disconnected or on error; this line is outside the try, so a null
            // redisKeys throws to the caller.
            RedisValue[] retArr = new RedisValue[redisKeys.Length];

            try
            {
                if (AnalyticsConnection.IsConnected)
                {
                    RedisKey[] keyList = new RedisKey[redisKeys.Length];

                    IDatabase cache = AnalyticsConnection.GetDatabase();

                    if (redisKeys.Length > 0)
                    {
                        for (int i = 0; i < redisKeys.Length; i++)
                        {
                            // Each string converts implicitly to a RedisKey; an empty array skips
                            // the loop.
                            keyList[i] = redisKeys[i];
                        }
                    }

                    // One batched read; values come back in key order, null for missing keys.
                    retArr = await cache.StringGetAsync(keyList);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisConnectorHelper.cs", "GetDataOnKeyList", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }

            return retArr;
        }
        #endregion
    }
}

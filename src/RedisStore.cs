/*
 * Holds the single process-wide RedisClient used for user session data.
 */
namespace RestBL.Common
{
    public static class RedisStore
    {
        public static readonly RedisClient RedisClient_UsersSessionData = new RedisClient(FT.GenericBL.ConfigManager.FINALYTICS_SESSION_STATE_REDIS_CONNSTRING);
    }
}

// Stand-in for FT.GenericBL, the maker's generic library, which can't be had here: the settings and
// the error log that RestBL.Common calls, and nothing else.
using System;
using System.Configuration;
using RestBL.Common;

namespace FT.GenericBL
{
    /// <summary>
    /// Redis settings, read once from the host's appSettings under the same names.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// "ON" keeps the user session cache in Redis; anything else keeps it in memory.
        /// </summary>
        public static string FINALYTICS_SESSION_STATE_REDIS_MODE = ConfigurationManager.AppSettings["FINALYTICS_SESSION_STATE_REDIS_MODE"];
        public static string FINALYTICS_SESSION_STATE_REDIS_CONNSTRING = ConfigurationManager.AppSettings["FINALYTICS_SESSION_STATE_REDIS_CONNSTRING"];
        public static string FINALYTICS_REDIS_CONNECTION_STRING = ConfigurationManager.AppSettings["FINALYTICS_REDIS_CONNECTION_STRING"];
    }

    /// <summary>
    /// Database connection strings and the error log's mode, read once from the host's appSettings
    /// under the same names.
    /// </summary>
    public static class GenericConfigManager
    {
        public static string WEBADMIN_CONN_STRING = ConfigurationManager.AppSettings["WEBADMIN_CONN_STRING"];
        public static string ODIN_CONN_STRING = ConfigurationManager.AppSettings["ODIN_CONN_STRING"];
        public static string EXCEPTION_STACKTRACE_STATUS = ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"];
    }

    /// <summary>
    /// The exception log under its other name: it writes through ErrorLogInfo.
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// With status "ON" the stack trace goes to the WCF log; otherwise the message alone goes
        /// to the error log.
        /// </summary>
        public static void WriteLog(string pageName, string functionName, string stackTraceStatus, Exception ex)
        {
            if (stackTraceStatus == "ON")
                ErrorLogInfo.WriteWCFErrorLog(pageName, functionName, ex);
            else
                ErrorLogInfo.LogError(ex.Message, functionName, pageName, "E");
        }
    }
}

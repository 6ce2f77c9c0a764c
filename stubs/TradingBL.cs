// Stand-in for FT.TradingBL, the maker's trading library, which can't be had here: the user master,
// the ODIN login details, the segment id mapping and single sign-on, called members only. It reads
// the MariaDB stand-in databases (stubs/db) through the data block stand-in.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        /// <summary>
        /// Mapped segment id to normal id: the inverse of RestCommonMethods.MappedExchgAllowedForLookUp.
        /// </summary>
        private static readonly Dictionary<int, int> dcMappedToNormal = new Dictionary<int, int>
        {
            { 1, 1 }, { 2, 2 }, { 8, 3 }, { 4, 4 }, { 16, 5 }, { 32, 6 }, { 64, 7 }, { 128, 8 },
            { 1024, 11 }, { 1025, 12 }, { 2048, 13 }, { 2049, 14 }, { 512, 15 }, { 4096, 16 },
            { 16384, 18 }, { 32768, 19 }, { 32769, 20 }, { 262144, 25 }, { 262145, 26 },
            { 536870912, 33 }, { 8388608, 34 }, { 268435456, 38 }, { 268435457, 39 }, { 16385, 40 }
        };

        /// <summary>
        /// Any id that is not a mapped one comes back as it is.
        /// </summary>
        public static int ConvertFromMappedSegmentIdToNormal(int mappedSegmentId)
        {
            int normalSegmentId;
            return dcMappedToNormal.TryGetValue(mappedSegmentId, out normalSegmentId) ? normalSegmentId : mappedSegmentId;
        }

        public static string GetGroupId(string userId, string connectionString)
        {
            return Convert.ToString(ExecuteForUser("stp_WAGetUserDetails", userId, connectionString).Tables[0].Rows[0]["sGroupId"]);
        }

        /// <summary>
        /// Runs a stored procedure whose one parameter is the user id.
        /// </summary>
        internal static DataSet ExecuteForUser(string storedProcedureName, string userId, string connectionString)
        {
            Database db = DatabaseFactory.CreateDatabase(connectionString, true);
            DbCommand dbCommand = db.GetStoredProcCommand(storedProcedureName);
            DbParameter dbParameter = dbCommand.CreateParameter();
            dbParameter.ParameterName = "p_sUserId";
            dbParameter.Value = userId;
            dbCommand.Parameters.Add(dbParameter);
            return db.ExecuteDataSet(dbCommand);
        }
    }

    public class UserInfo
    {
        public string TemplateId { get; set; }
        /// <summary>
        /// The ODIN database's connection string.
        /// </summary>
        public string OMConString { get; set; }
    }

    /// <summary>
    /// A user of the user master (the WebAdmin database).
    /// </summary>
    public class User
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string UserCode { get; set; }
        public string GroupCode { get; set; }
        public string UserName { get; set; }
        public UserInfo UserInfo { get; set; }
        public bool LoginThroughOdin { get; set; }
        public bool OdinUser { get; set; }
        public bool SSOEnabled { get; set; }
        public string SSOAPPId { get; set; }
        public string ManagerVersion { get; set; }
        public string UserUniqueId { get; set; }
        public int OdinCategory { get; set; }
        public string NewsCategories { get; set; }
        /// <summary>
        /// Mapped segment id as text to "ON" or "OFF".
        /// </summary>
        public Dictionary<string, string> ExchangesAllowed { get; set; }
        public Dictionary<string, string> LoginAllowed { get; set; }

        /// <summary>
        /// Loads the user and its segments; an unknown user throws. The two flags are taken as
        /// given: the whole user is loaded either way.
        /// </summary>
        public User(string userId, string groupId, bool blnFlag1, bool blnFlag2)
        {
            DataSet dsUser = CommonMethods.ExecuteForUser("stp_WAGetUserDetails", userId, GenericConfigManager.WEBADMIN_CONN_STRING);
            if (dsUser.Tables[0].Rows.Count == 0)
                throw new ArgumentException("Unknown user: " + userId);

            DataRow drUser = dsUser.Tables[0].Rows[0];
            UserId = Convert.ToString(drUser["sUserId"]);
            GroupId = groupId;
            UserCode = Convert.ToString(drUser["sUserCode"]);
            GroupCode = Convert.ToString(drUser["sGroupCode"]);
            UserName = Convert.ToString(drUser["sUserName"]);
            UserInfo = new UserInfo { TemplateId = Convert.ToString(drUser["sTemplateId"]), OMConString = GenericConfigManager.ODIN_CONN_STRING };
            LoginThroughOdin = Convert.ToBoolean(drUser["bLoginThroughOdin"]);
            OdinUser = Convert.ToBoolean(drUser["bOdinUser"]);
            SSOEnabled = Convert.ToBoolean(drUser["bSSOEnabled"]);
            SSOAPPId = Convert.ToString(drUser["sSSOAPPId"]);
            ManagerVersion = Convert.ToString(drUser["sManagerVersion"]);
            UserUniqueId = Convert.ToString(drUser["sUserUniqueId"]);
            OdinCategory = Convert.ToInt32(drUser["nOdinCategory"]);
            NewsCategories = Convert.ToString(drUser["sNewsCategories"]);

            ExchangesAllowed = new Dictionary<string, string>();
            LoginAllowed = new Dictionary<string, string>();
            foreach (DataRow drSegment in dsUser.Tables[1].Rows)
            {
                ExchangesAllowed[Convert.ToString(drSegment["nMarketSegmentId"])] = Convert.ToString(drSegment["sExchangeAllowed"]);
                LoginAllowed[Convert.ToString(drSegment["nMarketSegmentId"])] = Convert.ToString(drSegment["sLoginAllowed"]);
            }
        }

        /// <summary>
        /// The ODIN login details: eight result sets, the eighth (index 7) the user's client
        /// facility rows (Type, nBitValue).
        /// </summary>
        public DataSet GetODINLoginRelatedDetails(string userId, string omConString)
        {
            return CommonMethods.ExecuteForUser("stp_GetODINLoginRelatedDetails", userId, omConString);
        }
    }

    /// <summary>
    /// Single sign-on is a sign-in service, not rebuilt here: this plain stand-in hands out a new
    /// instance id on each call.
    /// </summary>
    public static class SSOUser
    {
        public static string GetInstanceId(string userId, string groupId, bool loginThroughOdin, UserInfo userInfo)
        {
            return Guid.NewGuid().ToString();
        }
    }
}

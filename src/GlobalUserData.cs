/*
 * Stores and fetches per-user session data, keyed by user id, either in one Redis hash or in an
 * in-process concurrent dictionary. The choice is made by a config switch that is read again on
 * every call, so the two stores never share entries. GetUserDetails is the main path: it returns
 * the stored UserData when there is one, otherwise builds one from the User object, its exchange
 * permissions and an ODIN dataset, then stores it through AddUserInfoToGlobalList. Every method
 * catches its own exceptions and logs them through ErrorLogInfo.WriteWCFErrorLog, so callers see
 * null or nothing rather than an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using FT.TradingBL;
using FT.GenericBL;
using System.Data;

namespace RestBL.Common
{
    public static class GlobalUserData
    {
        /// <summary>
        /// In-process store, used only when the Redis switch is not exactly "ON"; it is static, so
        /// it lives for the process and is shared by all requests.
        /// </summary>
        private static ConcurrentDictionary<string, UserData> dcUserSessionDataList = new ConcurrentDictionary<string, UserData>();

        /// <summary>
        /// All users share this single Redis hash; each user is a field named by user id, holding
        /// the JSON form of UserData.
        /// </summary>
        private static readonly string UserSessionData_RedisHashKey = "IBTRestServiceUserSessionData";

        public static void AddUserInfoToGlobalList(UserData objUserData)
        {
            try
            {
                // A null objUserData throws here and a null UserId makes the dictionary throw;
                // both land in the catch and are only logged.
                string szHashKey = objUserData.UserId;

                if (ConfigManager.FINALYTICS_SESSION_STATE_REDIS_MODE == "ON")
                {
                    RedisStore.RedisClient_UsersSessionData.HashSet(UserSessionData_RedisHashKey, szHashKey, objUserData);
                }
                else
                {
                    // An existing entry for the same user id is replaced by the new object, not
                    // merged with it.
                    dcUserSessionDataList.AddOrUpdate(szHashKey, objUserData, (key, oldValue) => objUserData);
                }
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("GlobalUserData.cs", "AddUserInfoGlobalList", ex);
            }
        }

        /// <summary>
        /// Returns null when the user is absent or the lookup fails. In Redis mode each call
        /// deserializes a new object, so changes made to it are not stored back; in memory mode the
        /// caller gets the stored instance itself, so changes show up for later callers.
        /// </summary>
        public static UserData GetUserInfoFromGlobalList(string userKey)
        {
            UserData outUserData = null;
            try
            {
                if (ConfigManager.FINALYTICS_SESSION_STATE_REDIS_MODE == "ON")
                {
                    outUserData = RedisStore.RedisClient_UsersSessionData.HashGet<UserData>(UserSessionData_RedisHashKey, userKey);

                }
                else
                {
                    dcUserSessionDataList.TryGetValue(userKey, out outUserData);
                }
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("GlobalUserData.cs", "GetUserInfoFromGlobalList", ex);
            }
            return outUserData;
        }

        /// <summary>
        /// Removing a user who is absent does nothing in either mode.
        /// </summary>
        public static void DeleteUserInfoFromGlobalList(string userKey)
        {
            try
            {
                if (ConfigManager.FINALYTICS_SESSION_STATE_REDIS_MODE == "ON")
                {
                    RedisStore.RedisClient_UsersSessionData.HashDelete(UserSessionData_RedisHashKey, userKey);

                }
                else
                {
                    UserData objUserData = null;
                    dcUserSessionDataList.TryRemove(userKey, out objUserData);
                }
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("GlobalUserData.cs", "DeleteUserInfoFromGlobalList", ex);
            }
        }

        /// <summary>
        /// Joins each row of the eighth table (index 7) as "Type|nBitValue" with "$" between rows;
        /// for rows (A, 1) and (B, 4) the loop builds "A|1$B|4$" and the trim gives "A|1$B|4". A
        /// null dataset or one with fewer than eight tables yields "", and a missing column throws,
        /// which also yields "".
        /// </summary>
        private static string GetClientFacilityTemplate(DataSet dsODINData)
        {
            string returnValue = "";

            try
            {
                if (dsODINData != null && dsODINData.Tables.Count > 7)
                {
                    for (int i = 0; i < dsODINData.Tables[7].Rows.Count; i++)
                    {
                        returnValue += Convert.ToString(dsODINData.Tables[7].Rows[i]["Type"]) + "|" + Convert.ToString(dsODINData.Tables[7].Rows[i]["nBitValue"]) + "$";
                    }
                }

                returnValue = returnValue.EndsWith("$") ? returnValue.Substring(0, returnValue.Length - 1) : returnValue;
            }
            catch (Exception ex)
            {
                returnValue = "";
                ErrorLogInfo.WriteWCFErrorLog("GlobalUserData.cs", "GetClientFacilityTemplate", ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Cache-aside lookup: the store is keyed by user id alone, so a stored entry is returned
        /// as it is, whatever strGroupId is passed.
        /// </summary>
        public static UserData GetUserDetails(string strUserId, string strGroupId)
        {
            UserData outUserData = null;

            try
            {
                outUserData = GetUserInfoFromGlobalList(strUserId);

                if (outUserData == null)
                {
                    User objUser = new User(strUserId, strGroupId, true, true);

                    if (objUser != null)
                    {
                        outUserData = new UserData();

                        outUserData.UserId = objUser.UserId;
                        // GroupId is fetched again through the web-admin connection string instead
                        // of being copied from objUser or from strGroupId.
                        outUserData.GroupId = CommonMethods.GetGroupId(strUserId, GenericConfigManager.WEBADMIN_CONN_STRING);
                        outUserData.UserCode = objUser.UserCode;
                        outUserData.GroupCode = objUser.GroupCode;
                        outUserData.TemplateId = objUser.UserInfo.TemplateId;
                        outUserData.LoginThroughOdin = objUser.LoginThroughOdin;
                        outUserData.OdinUser = objUser.OdinUser;
                        outUserData.SSOEnabled = objUser.SSOEnabled;
                        outUserData.SSOAPPId = objUser.SSOAPPId;
                        outUserData.ManagerVersion = objUser.ManagerVersion;
                        outUserData.UserUniqueId = objUser.UserUniqueId;
                        outUserData.OdinCategory = objUser.OdinCategory;
                        outUserData.SessionId = String.Empty;
                        outUserData.NewsCategories = objUser.NewsCategories;

                        // SSOInstanceId is resolved only for SSO users and stays null otherwise.
                        if (outUserData.SSOEnabled)
                        {
                            outUserData.SSOInstanceId = SSOUser.GetInstanceId(objUser.UserId, objUser.GroupId, objUser.LoginThroughOdin, objUser.UserInfo);
                        }

                        //Prepare a list of allowed exchanges for current user.
                        List<int> _AllowedExchangesMappedList = new List<int>();
                        // ExchangesAllowed keys are numeric segment ids, and a value of "ON" marks
                        // one as enabled; a non-numeric key makes Convert.ToInt32 throw, which
                        // ends the build in the catch.
                        if (objUser.ExchangesAllowed != null)
                        {
                            foreach (KeyValuePair<string, string> kvpLogin in objUser.ExchangesAllowed)
                            {
                                if (kvpLogin.Value == "ON")
                                {
                                    _AllowedExchangesMappedList.Add(Convert.ToInt32(kvpLogin.Key));
                                    // AllowedExchanges starts null and C# concatenation treats
                                    // null as empty, so enabled ids accumulate as "x$y$" in
                                    // enumeration order.
                                    outUserData.AllowedExchanges += CommonMethods.ConvertFromMappedSegmentIdToNormal(Convert.ToInt32(kvpLogin.Key)) + "$";
                                }
                            }
                        }

                        if (!String.IsNullOrEmpty(outUserData.AllowedExchanges))
                        {
                            // Drops the trailing "$"; when nothing is enabled, AllowedExchanges
                            // stays null rather than empty.
                            outUserData.AllowedExchanges = outUserData.AllowedExchanges.Substring(0, outUserData.AllowedExchanges.Length - 1);
                        }
                        //List of exchanges user is entitled for.
                        outUserData.AllowedExchangesMappedList = _AllowedExchangesMappedList;

                        //For User Specific Lookup
                        outUserData.UserName = objUser.UserName;


                        // The "$"-joined ids are turned into lookup segment codes; a null
                        // AllowedExchanges gives an empty list.
                        outUserData.AllowedExchangesMappedListForLookUp = RestCommonMethods.MappedExchgAllowedForLookUp(outUserData.AllowedExchanges);




                        //Prepare a list of allowed login segments for current user.
                        string _LoginAllowedExchanges = string.Empty;
                        if (objUser.LoginAllowed != null)
                        {
                            foreach (KeyValuePair<string, string> kvpLogin in objUser.LoginAllowed)
                            {
                                if (kvpLogin.Value == "ON")
                                {
                                    _LoginAllowedExchanges += CommonMethods.ConvertFromMappedSegmentIdToNormal(Convert.ToInt32(kvpLogin.Key)) + "$";
                                }
                            }

                            // Trims the trailing "$"; unlike AllowedExchanges, this ends up as an
                            // empty string, not null, when nothing is enabled or LoginAllowed is
                            // null.
                            _LoginAllowedExchanges = _LoginAllowedExchanges.Length > 0 ? _LoginAllowedExchanges.Substring(0, _LoginAllowedExchanges.Length - 1) : _LoginAllowedExchanges;
                        }
                        outUserData.LoginAllowedExchanges = _LoginAllowedExchanges;

                        //ODIN : Get Related Info
                        DataSet dsODINData = objUser.GetODINLoginRelatedDetails(strUserId, objUser.UserInfo.OMConString);

                        // CFT is empty when the ODIN dataset is null or has fewer than eight
                        // tables.
                        outUserData.CFT = GetClientFacilityTemplate(dsODINData);

                        // Stored only after every field above is filled; if any step throws first,
                        // the partly filled object is still returned but not stored, so the next
                        // call builds it again.
                        AddUserInfoToGlobalList(outUserData);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("GlobalUserData.cs", "GetUserDetails", ex);
            }

            return outUserData;
        }
    }

    /// <summary>
    /// Session record for one user; in Redis mode it round-trips through JSON, so only public
    /// get/set properties survive storage. GetUserDetails leaves ProductCode, the three participant
    /// ids and BSEPartType at their defaults.
    /// </summary>
    public class UserData
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string UserCode { get; set; }
        public string GroupCode { get; set; }
        public string TemplateId { get; set; }
        public bool LoginThroughOdin { get; set; }
        public bool OdinUser { get; set; }
        public bool SSOEnabled { get; set; }
        public string ManagerVersion { get; set; }
        /// <summary>
        /// Normal exchange ids joined by "$", such as "a$b", with no trailing separator.
        /// </summary>
        public string AllowedExchanges { get; set; }
        public string LoginAllowedExchanges { get; set; }
        public string UserUniqueId { get; set; }
        public string SessionId { get; set; }
        public int OdinCategory { get; set; }
        public int ProductCode { get; set; }
        /// <summary>
        /// Lookup segment codes computed from AllowedExchanges by
        /// RestCommonMethods.MappedExchgAllowedForLookUp.
        /// </summary>
        public List<int> AllowedExchangesMappedListForLookUp { get; set; }
        public string UserName { get; set; }

        public List<int> AllowedExchangesMappedList { get; set; }

        public string NewsCategories { get; set; }

        //SSO
        public string SSOAPPId { get; set; }
        public string SSOInstanceId { get; set; }

        public string NSEEQParticipantID { get; set; }
        public string NSEDERVParticipantID { get; set; }
        public string NSXParticipantID { get; set; }
        public string BSEPartType { get; set; }
        /// <summary>
        /// Set from GetClientFacilityTemplate: "Type|nBitValue" pairs joined by "$".
        /// </summary>
        public string CFT { get; set; }
    }
}

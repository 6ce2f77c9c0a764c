/*
 * Runs one xUnit test for each job of RestBL.Common, using the databases and Redis named in the
 * settings. Results are checked against the rows Site inserts before the first test, and against
 * today's log files read back through Site.Log. xUnit builds a new instance for each test, so
 * every test gets its own request context. The tests run one at a time and share static settings
 * and caches, so a test that changes the session mode leaves it changed for the tests after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FT.GenericBL;
using StackExchange.Redis;
using Xunit;

namespace RestBL.Common.Tests
{
    /// <summary>
    /// One test a job, through RestBL.Common as the example calls it.
    /// </summary>
    public class JobTests
    {
        public JobTests()
        {
            // The first use of Site runs its static constructor, which reads the settings and
            // inserts the test rows before any job runs.
            Site.Enter();
        }

        [Fact]
        public void Logging_WritesEachLogToTheDaysFile()
        {
            // A fresh 32-digit mark tells this run's lines apart from earlier lines in the same
            // day's file.
            string strMark = Guid.NewGuid().ToString("N");
            ErrorLogInfo.WriteInfoLog("info " + strMark);
            ErrorLogInfo.WriteExceptionLog("exception " + strMark);
            try
            {
                throw new InvalidOperationException("wcf " + strMark);
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("JobTests.cs", "Logging", ex);
            }
            ErrorLogInfo.LogError("error " + strMark, "Logging", "JobTests.cs", "E");

            Assert.Contains("info " + strMark, Site.Log("InfoLog", "InfoLog"));
            Assert.Contains("exception " + strMark, Site.Log("ErrorLog", "ErrorLog"));
            // The exception log and the error log share ErrorLog/ErrorLog; the WCF log goes to
            // ErrorLog/WCFLog.
            Assert.Contains("wcf " + strMark, Site.Log("ErrorLog", "WCFLog"));
            Assert.Contains("error " + strMark, Site.Log("ErrorLog", "ErrorLog"));

            // Requests log at the same time: no line is lost.
            Parallel.For(0, 200, i => ErrorLogInfo.WriteInfoLog("parallel " + i + " " + strMark));
            // Parallel.For returns only after all 200 writes finish, so the file is read once
            // every line should be in it.
            string strInfoLog = Site.Log("InfoLog", "InfoLog");
            Assert.All(Enumerable.Range(0, 200), i => Assert.Contains("parallel " + i + " " + strMark, strInfoLog));
        }

        [Theory]
        [InlineData("OFF")]
        [InlineData("ON")]
        public void SessionCache_AddsGetsAndDeletesAUser(string strMode)
        {
            // This static setting stays changed for later tests; ON keeps sessions in Redis and
            // OFF keeps them in memory.
            ConfigManager.FINALYTICS_SESSION_STATE_REDIS_MODE = strMode;
            string strUserId = "SESSION" + Guid.NewGuid().ToString("N");

            GlobalUserData.AddUserInfoToGlobalList(new UserData { UserId = strUserId, UserName = "Session User" });
            Assert.Equal("Session User", GlobalUserData.GetUserInfoFromGlobalList(strUserId).UserName);
            // The user may be a field of the Redis session hash only in ON mode.
            Assert.Equal(strMode == "ON", RedisStore.RedisClient_UsersSessionData.Connection.GetDatabase().HashExists("IBTRestServiceUserSessionData", strUserId));

            GlobalUserData.DeleteUserInfoFromGlobalList(strUserId);
            Assert.Null(GlobalUserData.GetUserInfoFromGlobalList(strUserId));
        }

        [Fact]
        public void GetUserDetails_BuildsTheSessionAndCachesIt()
        {
            // Clearing the cache first makes GetUserDetails read the database instead of returning
            // a cached session.
            GlobalUserData.DeleteUserInfoFromGlobalList("TEST01");

            UserData objUser = GlobalUserData.GetUserDetails("TEST01", "TGRP01");

            Assert.Equal("TEST01", objUser.UserId);
            Assert.Equal("TGRP01", objUser.GroupId);
            Assert.Equal("TTPL", objUser.TemplateId);
            Assert.Equal(3, objUser.OdinCategory);
            // TEST01's segments 2 and 4 have exchange ON and 64 has it OFF, so AllowedExchanges is
            // 2$4; login is ON for 4 and 64, which map to 4 and 7, giving 4$7.
            Assert.Equal("2$4", objUser.AllowedExchanges);
            Assert.Equal(new List<int> { 2, 4 }, objUser.AllowedExchangesMappedList);
            Assert.Equal(new List<int> { 2, 1, 4, 8 }, objUser.AllowedExchangesMappedListForLookUp);
            Assert.Equal("4$7", objUser.LoginAllowedExchanges);
            // The two client facility rows, (T1, 1) and (T2, 8), are joined as Type|bit value
            // pairs separated by $.
            Assert.Equal("T1|1$T2|8", objUser.CFT);
            Assert.False(string.IsNullOrEmpty(objUser.SSOInstanceId));
            Assert.Equal("T1|1$T2|8", GlobalUserData.GetUserInfoFromGlobalList("TEST01").CFT);
        }

        [Fact]
        public async Task MarketData_ReadsWhatRedisHolds()
        {
            IDatabase objCache = RedisConnectorHelper.AnalyticsConnection.GetDatabase();
            objCache.StringSet("test:ltp:1", "101.5");
            objCache.StringSet("test:ltp:2", "202.5");
            objCache.HashSet("test:quote", new[] { new HashEntry("open", "99"), new HashEntry("close", "100") });

            Assert.Equal("101.5", RedisConnectorHelper.GetData("test:ltp:1"));
            Assert.Equal("202.5", await RedisConnectorHelper.GetDataAsync("test:ltp:2"));
            Assert.Equal(new RedisValue[] { "101.5", "202.5" }, RedisConnectorHelper.GetData(new RedisKey[] { "test:ltp:1", "test:ltp:2" }));
            // The fields come back in the order asked for, close then open, so 100 comes before
            // 99.
            Assert.Equal(new RedisValue[] { "100", "99" }, RedisConnectorHelper.GetHashData("test:quote", new RedisValue[] { "close", "open" }));
            Assert.Equal(new RedisValue[] { "1|22" }, RedisConnectorHelper.GetKeysScrips(""));
        }

        [Fact]
        public void MappedExchgAllowedForLookUp_GivesTheMappedSegments()
        {
            // By RuleTests, 1 gives 1 and 4 gives 4 and 8, so 7 adds 64 and 128.
            Assert.Equal(new List<int> { 1, 4, 8, 64, 128 }, RestCommonMethods.MappedExchgAllowedForLookUp("1$4$7"));
        }

        [Fact]
        public void UniversalLookup_ReturnsTheScripMaster()
        {
            List<LookupData> lstLookup = UniversalLookup.LoadLookupDataList();
            LookupData objSip = lstLookup.Single(x => x.nToken == 900001);
            // Rows inserted under mapped ids 1, 8 and 4096 come back under normal ids 1, 3 and 16;
            // only TSTSIP, which is also in tbl_EQSIPScripMaster, has nIsSIP 1.
            Assert.Equal(1, objSip.nMarketSegmentId);
            Assert.Equal(1, objSip.nIsSIP);
            Assert.Equal("TSTSIP", objSip.sSymbol);
            Assert.Equal(3, lstLookup.Single(x => x.nToken == 900002).nMarketSegmentId);
            Assert.Equal(0, lstLookup.Single(x => x.nToken == 900002).nIsSIP);
            Assert.Equal(16, lstLookup.Single(x => x.nToken == 900003).nMarketSegmentId);

            // GetScripMaster takes the mapped id 4096, so it finds the row inserted under 4096.
            Assert.Equal(new[] { 900003 }, Tokens(UniversalLookup.GetScripMaster(4096)));

            DataTable dtCmots = UniversalLookup.GetScripMasterOfCMOTSSegments();
            Assert.Contains(900001, Tokens(dtCmots));
            Assert.Contains(900002, Tokens(dtCmots));
            Assert.All(dtCmots.AsEnumerable(), x => Assert.Contains(x.Field<int>("nMarketSegmentId"), new[] { 1, 8 }));
        }

        [Fact]
        public void EQSIPAPIScripMaster_LogsTheMissingSqlServerAndTheLookupStillLoads()
        {
            // Counting before and after allows for entries that earlier calls left in today's
            // file.
            int intBefore = Regex.Matches(Site.Log("ErrorLog", "WCFLog"), "Function: EQSIPAPIScripMaster").Count;

            UniversalLookup.EQSIPAPIScripMaster();

            Assert.Equal(intBefore + 1, Regex.Matches(Site.Log("ErrorLog", "WCFLog"), "Function: EQSIPAPIScripMaster").Count);
            // After the failed call, the lookup must still load.
            Assert.NotEmpty(UniversalLookup.LoadLookupData().Tables[0].Rows);
        }

        internal static int[] Tokens(DataTable dtScrips)
        {
            // Site inserts only tokens of 900000 and up, so this filter drops every other row of
            // the shared table.
            return dtScrips.AsEnumerable().Select(x => x.Field<int>("nToken")).Where(x => x >= 900000).ToArray();
        }
    }
}

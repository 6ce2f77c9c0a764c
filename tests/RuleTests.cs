/*
 * Pins down the finer rules that RestBL.Common's jobs rest on: how the logs split, escape and
 * route messages, and the segment lists built for lookup. It also covers cache hits and misses in
 * GetUserDetails, Redis reads of missing keys and their ordering, and the reuse of cached lookup
 * results. Each test gets its own request context from Site.Enter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using StackExchange.Redis;
using Xunit;

namespace RestBL.Common.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        public RuleTests()
        {
            Site.Enter();
        }

        [Fact]
        public void ErrorLogInfo_SplitsOnTheSeparatorSkipsBlankPartsAndKeepsCommasInOneColumn()
        {
            string strMark = Guid.NewGuid().ToString("N");
            // Splitting on newline leaves an empty last element after the final newline, so two
            // new lines add exactly two elements and the last written line sits at Length - 2.
            int intLinesBefore = Site.Log("InfoLog", "InfoLog").Split('\n').Length;

            // The separator cuts the text into an empty part, two marked parts and a blank part;
            // the empty and blank parts are skipped, which gives two lines.
            ErrorLogInfo.WriteInfoLog("à" + strMark + "-1à  à" + strMark + "-2à");

            string[] arrLines = Site.Log("InfoLog", "InfoLog").Split('\n');
            Assert.Equal(intLinesBefore + 2, arrLines.Length);
            Assert.EndsWith("," + strMark + "-1", arrLines[arrLines.Length - 3].TrimEnd('\r'));
            Assert.EndsWith("," + strMark + "-2", arrLines[arrLines.Length - 2].TrimEnd('\r'));

            ErrorLogInfo.LogError("a,b " + strMark, "Rules", "RuleTests.cs", "E");
            ErrorLogInfo.LogError("lower " + strMark, "Rules", "RuleTests.cs", "e");
            // The comma became #, so the message stays in one CSV column.
            Assert.Contains("a#b " + strMark, Site.Log("ErrorLog", "ErrorLog"));
            // A lowercase e is not taken as an error, so the message goes to the info log instead.
            Assert.DoesNotContain("lower " + strMark, Site.Log("ErrorLog", "ErrorLog"));
            Assert.Contains("lower " + strMark, Site.Log("InfoLog", "InfoLog"));
        }

        /// <summary>
        /// By this data, 11 alone gives nothing and 12 with 11 gives 1025; when 15 is present, 12
        /// and 11 give 1024 instead, and empty or null input gives an empty list.
        /// </summary>
        [Theory]
        [InlineData("2$1", new[] { 2, 1 })]
        [InlineData("1", new[] { 1 })]
        [InlineData("4", new[] { 4, 8 })]
        [InlineData("3", new[] { 8 })]
        [InlineData("16$15$12$11", new[] { 4096, 512, 1024 })]
        [InlineData("15$12$11", new[] { 512, 1024 })]
        [InlineData("12$11", new[] { 1025 })]
        [InlineData("11", new int[0])]
        [InlineData("25", new[] { 262144 })]
        [InlineData("", new int[0])]
        [InlineData(null, new int[0])]
        public void MappedExchgAllowedForLookUp_FollowsTheSegmentRules(string strAllowed, int[] arrExpected)
        {
            Assert.Equal(arrExpected.ToList(), RestCommonMethods.MappedExchgAllowedForLookUp(strAllowed));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("", null)]
        [InlineData("  NSE ", "NSE")]
        public void CheckNull_GivesNullForEmptyAndTrimsTheRest(string strValue, string strExpected)
        {
            Assert.Equal(strExpected, RestCommonMethods.CheckNull(strValue));
        }

        [Fact]
        public void GetUserDetails_ReturnsACacheHitWithoutReadingTheUser()
        {
            GlobalUserData.AddUserInfoToGlobalList(new UserData { UserId = "CACHEONLY", UserName = "From Cache" });

            // No CACHEONLY user exists in the database, so the name can only come from the cache;
            // the entry stays cached after the test.
            Assert.Equal("From Cache", GlobalUserData.GetUserDetails("CACHEONLY", "G").UserName);
        }

        [Fact]
        public void GetUserDetails_GivesNoFacilityTemplateToAUserWithoutFacilities()
        {
            GlobalUserData.DeleteUserInfoFromGlobalList("TEST02");

            UserData objUser = GlobalUserData.GetUserDetails("TEST02", "TGRP02");

            // TEST02 has no client facility rows, so CFT is empty rather than null; its row has 0
            // where TEST01's has 1, and it gets no instance id.
            Assert.Equal("", objUser.CFT);
            Assert.Null(objUser.SSOInstanceId);
        }

        [Fact]
        public void GetUserDetails_GivesNullAndLogsForAnUnknownUser()
        {
            string strUserId = "NOSUCH" + Guid.NewGuid().ToString("N");

            Assert.Null(GlobalUserData.GetUserDetails(strUserId, "G"));
            Assert.Null(GlobalUserData.GetUserInfoFromGlobalList(strUserId));
            // Loading the unknown id throws; GetUserDetails logs the error, caches nothing and
            // returns null.
            Assert.Contains("Unknown user: " + strUserId, Site.Log("ErrorLog", "WCFLog"));
        }

        [Fact]
        public async Task RedisConnectorHelper_MissingKeySortedOrderAndKeyListOrder()
        {
            IDatabase objCache = RedisConnectorHelper.AnalyticsConnection.GetDatabase();
            objCache.KeyDelete(new RedisKey[] { "test:missing", "test:sorted" });
            objCache.StringSet("test:first", "1");
            objCache.StringSet("test:last", "3");
            objCache.SortedSetAdd("test:sorted", new[] { new SortedSetEntry("high", 30), new SortedSetEntry("low", 10), new SortedSetEntry("mid", 20) });

            Assert.Equal("", RedisConnectorHelper.GetData("test:missing"));
            // Members come back in ascending score order, not insertion order.
            Assert.Equal(new RedisValue[] { "low", "mid", "high" }, RedisConnectorHelper.GetSortedData("test:sorted"));
            // A missing key gives "" from GetData, but RedisValue.Null in its slot from
            // GetDataOnKeyList, whose results follow the order of the keys given.
            Assert.Equal(new RedisValue[] { "3", RedisValue.Null, "1" }, await RedisConnectorHelper.GetDataOnKeyList(new[] { "test:last", "test:missing", "test:first" }));
        }

        [Fact]
        public void UniversalLookup_ServesRepeatCallsFromTheCache()
        {
            // Assert.Same checks reference equality, so a repeat call must return the very object
            // the first call cached.
            Assert.Same(UniversalLookup.LoadLookupData(), UniversalLookup.LoadLookupData());
            Assert.Same(UniversalLookup.LoadLookupDataList(), UniversalLookup.LoadLookupDataList());
            Assert.Same(UniversalLookup.GetScripMaster(8), UniversalLookup.GetScripMaster(8));
            Assert.Same(UniversalLookup.GetScripMasterOfCMOTSSegments(), UniversalLookup.GetScripMasterOfCMOTSSegments());
        }

        [Fact]
        public void UniversalLookup_GivesAnEmptyTableForASegmentWithNoRows()
        {
            // A segment with no rows gives an empty table, not null.
            Assert.Equal(0, UniversalLookup.GetScripMaster(123456).Rows.Count);
        }
    }
}

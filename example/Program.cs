// The one short example: it does the ASP.NET host's part (an application domain over this folder,
// with Web.config, and a request context in it), then calls each job of RestBL.Common once.
// Usage: Example.exe <userId> <groupId> <mappedSegmentId> [marketDataKey ...]
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json;
using RestBL.Common;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string strSiteDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // CreateApplicationHost starts a new application domain rooted at strSiteDir and
            // returns a proxy to a Site created there; that domain must be able to load this
            // assembly from the site folder.
            Site objSite = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", strSiteDir);
            objSite.Run(args);
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject makes the returned Site a proxy, so Run, and all the static
    /// state it touches, live in the hosted domain rather than the launcher's.
    /// </summary>
    public class Site : MarshalByRefObject
    {
        public void Run(string[] args)
        {
            // Without a request context, HttpContext.Current stays null and the MapPath call below
            // throws; the worker request writes its output to a StringWriter that is then
            // discarded.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            string strUserId = args[0];
            // At least three arguments are needed, or args[0] to args[2] throw; for "U1 G1 8 k1
            // k2" the keys are k1 and k2.
            string[] arrKeys = args.Skip(3).ToArray();

            ErrorLogInfo.WriteInfoLog("example: info");
            ErrorLogInfo.WriteExceptionLog("example: exception log");
            try
            {
                // Throwing gives the exception a stack trace before it reaches the WCF log.
                throw new Exception("example: WCF log");
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("Program.cs", "Run", ex);
            }
            // RuleTests shows that "E" sends the message to the error log, while a lowercase "e"
            // sends it to the info log.
            ErrorLogInfo.LogError("example: error", "Run", "Program.cs", "E");
            Console.WriteLine("logs: " + HttpContext.Current.Server.MapPath("~/Logs"));

            Console.WriteLine("GetUserDetails: " + JsonConvert.SerializeObject(GlobalUserData.GetUserDetails(strUserId, args[1])));
            // For a known user, GetUserDetails has just cached it, so this prints found, and the
            // line after the delete prints null.
            Console.WriteLine("GetUserInfoFromGlobalList: " + (GlobalUserData.GetUserInfoFromGlobalList(strUserId) != null ? "found" : "null"));
            GlobalUserData.DeleteUserInfoFromGlobalList(strUserId);
            Console.WriteLine("after DeleteUserInfoFromGlobalList: " + (GlobalUserData.GetUserInfoFromGlobalList(strUserId) != null ? "found" : "null"));

            foreach (string strKey in arrKeys)
                Console.WriteLine("GetData " + strKey + ": " + RedisConnectorHelper.GetData(strKey));
            Console.WriteLine("GetDataOnKeyList: " + string.Join(", ", RedisConnectorHelper.GetDataOnKeyList(arrKeys).Result));
            foreach (var strKey in RedisConnectorHelper.GetKeysScrips(""))
                Console.WriteLine("GetSortedData " + strKey + ": " + string.Join(", ", RedisConnectorHelper.GetSortedData(strKey)));

            var lstLookup = UniversalLookup.LoadLookupDataList();
            Console.WriteLine("LoadLookupDataList: " + lstLookup.Count + " rows");
            foreach (LookupData objRow in lstLookup.Take(5))
                Console.WriteLine("  " + objRow.nMarketSegmentId + " " + objRow.sSymbol + " " + objRow.sSeries + " token " + objRow.nToken + " nIsSIP " + objRow.nIsSIP);
            // A third argument that is not a number makes Convert.ToInt32 throw FormatException.
            PrintTable("GetScripMaster(" + args[2] + ")", UniversalLookup.GetScripMaster(Convert.ToInt32(args[2])));
            PrintTable("GetScripMasterOfCMOTSSegments", UniversalLookup.GetScripMasterOfCMOTSSegments());
            UniversalLookup.EQSIPAPIScripMaster();
            Console.WriteLine("EQSIPAPIScripMaster: done; see the error log");
        }

        /// <summary>
        /// Each row must have nMarketSegmentId, sSymbol and nToken columns, or the indexer throws
        /// ArgumentException.
        /// </summary>
        private static void PrintTable(string strTitle, DataTable dtTable)
        {
            Console.WriteLine(strTitle + ": " + dtTable.Rows.Count + " rows");
            foreach (DataRow drRow in dtTable.Rows)
                Console.WriteLine("  " + drRow["nMarketSegmentId"] + " " + drRow["sSymbol"] + " token " + drRow["nToken"]);
        }
    }
}

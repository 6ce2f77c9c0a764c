using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Hosting;
using FT.GenericBL;
using MySqlConnector;
using Xunit;

// The jobs share static state (settings, caches, log writer), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestBL.Common.Tests
{
    /// <summary>
    /// Does the ASP.NET host's part for the tests: this folder is the site, with the example's
    /// Web.config as the settings, and each test gets a request context. Before the first test it
    /// puts the tests' own rows into the stand-in databases.
    /// </summary>
    internal static class Site
    {
        internal static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        static Site()
        {
            // Once System.Web starts in this domain, it hides the assembly's config, which holds
            // the settings: they are read before.
            RuntimeHelpers.RunClassConstructor(typeof(ConfigManager).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(GenericConfigManager).TypeHandle);
            AppDomain objDomain = AppDomain.CurrentDomain;
            objDomain.SetData(".appDomain", "*");
            objDomain.SetData(".appPath", Dir);
            objDomain.SetData(".appVPath", "/");
            objDomain.SetData(".hostingVirtualPath", "/");
            objDomain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            objDomain.SetData(".appId", "RestBL.Common.Tests");

            string strWebAdmin = GenericConfigManager.WEBADMIN_CONN_STRING;
            string strOdin = GenericConfigManager.ODIN_CONN_STRING;
            Sql(strWebAdmin, "DELETE FROM tbl_WAUser WHERE sUserId LIKE 'TEST%'; DELETE FROM tbl_WAUserSegment WHERE sUserId LIKE 'TEST%'");
            Sql(strWebAdmin, "INSERT INTO tbl_WAUser VALUES (@p0, @p1, 'TUC', 'TGC', 'Test User', 'TTPL', 0, 1, @p2, 'TAPP', '2.0', 'TU01', 3, 'NEWS')", "TEST01", "TGRP01", 1);
            Sql(strWebAdmin, "INSERT INTO tbl_WAUser VALUES (@p0, @p1, 'TUC', 'TGC', 'Test User', 'TTPL', 0, 1, @p2, 'TAPP', '2.0', 'TU02', 3, 'NEWS')", "TEST02", "TGRP02", 0);
            Sql(strWebAdmin, "INSERT INTO tbl_WAUserSegment VALUES (@p0, 2, 'ON', 'OFF'), (@p0, 4, 'ON', 'ON'), (@p0, 64, 'OFF', 'ON'), (@p1, 1, 'ON', 'ON')", "TEST01", "TEST02");
            Sql(strOdin, "DELETE FROM tbl_ClientFacility WHERE sUserId LIKE 'TEST%'; INSERT INTO tbl_ClientFacility VALUES (@p0, 'T1', 1), (@p0, 'T2', 8)", "TEST01");
            Sql(strOdin, "DELETE FROM tbl_ScripMaster WHERE nToken >= 900000; DELETE FROM tbl_EQSIPScripMaster WHERE sSymbol LIKE 'TST%'");
            Sql(strOdin, "INSERT INTO tbl_ScripMaster (nMarketSegmentId, sSeries, sSymbol, nToken) VALUES (@p0, 'EQ', 'TSTSIP', 900001), (@p1, 'XX', 'TSTFUT', 900002), (@p2, 'XX', 'TSTCUR', 900003)", 1, 8, 4096);
            Sql(strOdin, "INSERT INTO tbl_EQSIPScripMaster VALUES (@p0, 'EQ', 'TSTSIP')", 1);
        }

        internal static void Enter()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
        }

        /// <summary>
        /// Runs SQL of the tests' own, the values as parameters @p0, @p1, ...
        /// </summary>
        internal static void Sql(string strConnString, string strSql, params object[] arrValues)
        {
            using (MySqlConnection objConnection = new MySqlConnection(strConnString))
            {
                objConnection.Open();
                MySqlCommand objCommand = new MySqlCommand(strSql, objConnection);
                for (int i = 0; i < arrValues.Length; i++)
                    objCommand.Parameters.AddWithValue("@p" + i, arrValues[i]);
                objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Today's log file of that name under Logs/strFolder, or "" when there is none yet.
        /// </summary>
        internal static string Log(string strFolder, string strName)
        {
            string strPath = Path.Combine(Dir, "Logs", strFolder, strName + DateTime.Now.ToString("yyyyMMdd") + ".csv");
            return File.Exists(strPath) ? File.ReadAllText(strPath) : "";
        }
    }
}

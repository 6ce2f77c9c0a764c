using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;

namespace RestBL.Common
{
    /// Summary description for ErrorLogInfo.
    public class ErrorLogInfo
    {
        /// <summary>
        /// Both paths are set once by the static constructor. If that fails, they stay null and
        /// every write fails silently in its own catch.
        /// </summary>
        private static string FolderPath;
        private static string ErrorFolderPath;
        /// <summary>
        /// One writer shared across all threads and calls, so each write method runs for one
        /// thread at a time.
        /// </summary>
        static StreamWriter sw;

        //A column Seperator Char
        private const char C_S_Alpha = 'à';

        /// Static Constructor ( To get the web related info like path from. )
        static ErrorLogInfo()
        {
            try
            {
                /// Get the Folder Path.
                FolderPath = System.Web.HttpContext.Current.Server.MapPath("~/Logs/InfoLog");
                ErrorFolderPath = System.Web.HttpContext.Current.Server.MapPath("~/Logs/ErrorLog");


                /// Check the directory exists
                if (!Directory.Exists(FolderPath))
                {
                    /// Create the directory
                    Directory.CreateDirectory(FolderPath);
                }

                /// Format the directory
                if (!FolderPath.EndsWith("\\"))
                {
                    // The trailing separator is needed because file names are appended by plain
                    // string concatenation.
                    FolderPath += "\\";
                }


                /// Check the directory exists
                if (!Directory.Exists(ErrorFolderPath))
                {
                    /// Create the directory
                    Directory.CreateDirectory(ErrorFolderPath);
                }

                /// Format the directory
                if (!ErrorFolderPath.EndsWith("\\"))
                {
                    ErrorFolderPath += "\\";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To Write the /Info Log Message.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteInfoLog(String message)
        {
            try
            {
                // One file per calendar day, by local time, e.g. InfoLog20240315.csv, opened in
                // append mode.
                sw = new StreamWriter(FolderPath + "InfoLog" + DateTime.Now.Year.ToString("0000") +
                    DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", true);
                // A message may hold several lines joined by the 'à' separator; each non-blank
                // part becomes its own timestamped row.
                List<string> messageLogger = message.Split(C_S_Alpha).ToList();

                foreach (string info in messageLogger)
                {
                    // Blank parts are skipped so that separators at the ends do not write empty
                    // rows.
                    if (info.Trim().Length != 0)
                        sw.WriteLine(DateTime.Now.ToString()+ "," + info);
                }
                // Close is skipped if a write throws, and the open handle then stays on the shared
                // writer.
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To Write the WCF Error Log Message.
        /// </summary>
        /// <param name="strPageName">Page name.</param>
        /// <param name="strFunctionName">Function name.</param>
        /// <param name="ex">Exception to be logged.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteWCFErrorLog(String strPageName, String strFunctionName, Exception ex)
        {
            try
            {
                sw = new StreamWriter(ErrorFolderPath + "WCFLog" + DateTime.Now.Year.ToString("0000") +
                                                        DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", true);
                // Commas are swapped for '#' so the text stays in one CSV column. This throws when
                // ex is null, or when StackTrace is null (an exception that was never thrown), and
                // the line is then silently lost.
                sw.WriteLine(System.DateTime.Now.ToString() + ",PageName: " + strPageName + ",Function: " + strFunctionName + "," + ex.StackTrace.Replace(',', '#') +"," + ex.ToString().Replace(',', '#'));
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To Write the Error Log Message.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WriteExceptionLog(String message)
        {
            try
            {
                // Unlike WriteInfoLog, rows get no timestamp here.
                sw = new StreamWriter(ErrorFolderPath + "ErrorLog" + DateTime.Now.Year.ToString("0000") +
                                                        DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", true);
                List<string> messageLogger = message.Split(C_S_Alpha).ToList();

                foreach (string info in messageLogger)
                {
                    if (info.Trim().Length != 0)
                        sw.WriteLine(info);
                }
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// To Write the Error Log Message.
        /// </summary>
        /// <param name="strMessage">Message to be logged.</param>
        /// <param name="strFnName">Function name.</param>
        /// <param name="strPageName">Page name.</param>
        /// <param name="strFlag">"E" for the error log, otherwise the info log.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void LogError(string strMessage, string strFnName, string strPageName, string strFlag)
        {
            try
            {
                // Only the exact value "E" goes to the error file; anything else, including null
                // or "e", goes to the info log.
                if(strFlag == "E")
                    sw = new StreamWriter(ErrorFolderPath + "ErrorLog" + DateTime.Now.Year.ToString("0000") +
                                                        DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", true);
                else
                    sw = new StreamWriter(FolderPath + "InfoLog" + DateTime.Now.Year.ToString("0000") +
                                                        DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".csv", true);

                // Throws on a null message, and the entry is then silently dropped.
                sw.WriteLine(System.DateTime.Now.ToString() + ",PageName: " + strPageName + ",Function: " + strFnName + "," + strMessage.Replace(',', '#'));
                sw.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}

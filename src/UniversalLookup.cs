/*
 * Loads a universal lookup of instrument rows from a stored procedure and keeps it in the ASP.NET
 * cache, then serves views of it. LoadLookupData is the root. On a cache miss it first refreshes
 * tbl_EQSIPScripMaster through EQSIPAPIScripMaster, then runs stp_GetUniversalLookupData and
 * caches the DataSet under "UniversalLookup". LoadLookupDataList, GetScripMaster and
 * GetScripMasterOfCMOTSSegments each build their own view from table 0 of that DataSet and cache
 * it under a separate key, so repeat calls skip the database. Every entry is added with no expiry
 * and NotRemovable priority, and nothing here removes or rebuilds one. Each method logs exceptions
 * and returns what it has built so far.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Linq;
using FT.GenericBL;
using FT.TradingBL;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;

namespace RestBL.Common
{
    public static class UniversalLookup
    {
        #region Universal Lookup

        #region New from WP Project(UniversalLookup)
        /// <summary>
        /// Returns the cached lookup DataSet, or loads and caches it on first use. If the query
        /// throws, the empty DataSet created here is returned and nothing is cached, so the next
        /// call tries the load again.
        /// </summary>
        public static DataSet LoadLookupData()
        {
            DataSet ds = new DataSet();
            try
            {

                // Checking the cache and adding to it are separate steps, so two requests that
                // miss at the same time both run the refresh and the query. Cache.Add leaves an
                // existing entry in place, so the first add wins, but each caller still returns
                // the DataSet it loaded itself.
                if (HttpContext.Current.Cache["UniversalLookup"] == null)
                {
                    // The EQSIP refresh runs only on a cache miss and always before the lookup
                    // procedure. It catches and logs its own failures, so a failed refresh does
                    // not stop the lookup from loading.
                    EQSIPAPIScripMaster();

                    Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.ODIN_CONN_STRING, true);
                    System.Data.Common.DbCommand dbCommand = db.GetStoredProcCommand("stp_GetUniversalLookupData");
                    // A timeout of 0 means ADO.NET waits as long as the procedure takes instead of
                    // giving up after the default 30 seconds.
                    dbCommand.CommandTimeout = 0;
                    ds = db.ExecuteDataSet(dbCommand);
                    //Add to local cache..
                    HttpContext.Current.Cache.Add("UniversalLookup", ds, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.NotRemovable, null);

                }
                else
                {
                    ds = (DataSet)HttpContext.Current.Cache["UniversalLookup"];
                }
                return ds;
            }
            catch (Exception ex)
            {
                // Control reaches this point only when an exception occurs. The return below then
                // hands back the empty, uncached DataSet.
                ErrorLogInfo.WriteWCFErrorLog("DataFetcher.cs", "LoadLookupData", ex);
            }

            return ds;
        }

        /// <summary>
        /// Projects every row of lookup table 0 into a LookupData object and caches the list under
        /// "LookupDataList". The list is built once and is not rebuilt later, even if the root
        /// DataSet changes.
        /// </summary>
        public static List<LookupData> LoadLookupDataList()
        {
            List<LookupData> lstLookupDataList = new List<LookupData>();

            try
            {
                if (HttpContext.Current.Cache["LookupDataList"] == null)
                {
                    // If LoadLookupData failed and returned an empty DataSet, Tables[0] throws.
                    // The catch then returns an empty list and caches nothing.
                    DataSet dsLoadLookupData = LoadLookupData();

                    lstLookupDataList = (from x in dsLoadLookupData.Tables[0].AsEnumerable()
                                         select new LookupData
                                         {
                                             // A null description becomes "" and any other value
                                             // is uppercased. The int columns use Field<int>,
                                             // which throws on DBNull, so one null in any of them
                                             // aborts the whole list. The segment id is run
                                             // through ConvertFromMappedSegmentIdToNormal here,
                                             // while GetScripMaster filters on the raw stored
                                             // value.
                                             sDerivitiveDesc = x.Field<string>("sDerivitiveDesc") == null ? "" : x.Field<string>("sDerivitiveDesc").ToUpper(),
                                             sSecurityDesc = x.Field<string>("sSecurityDesc"),
                                             nRegularLot = x.Field<int>("nRegularLot"),
                                             nMarketSegmentId = CommonMethods.ConvertFromMappedSegmentIdToNormal(x.Field<int>("nMarketSegmentId")),
                                             nInstrumentType = x.Field<int>("nInstrumentType"),
                                             nPriceBdAttribute = x.Field<int>("nPriceBdAttribute"),
                                             nExpiryDate = x.Field<int>("nExpiryDate"),
                                             sInstrumentName = x.Field<string>("sInstrumentName"),
                                             sOptionType = x.Field<string>("sOptionType"),
                                             sSymbol = x.Field<string>("sSymbol"),
                                             DecimalLocator = x.Field<int>("DecimalLocator"),
                                             nFIILimit = x.Field<int>("nFIILimit"),
                                             nNRILimit = x.Field<int>("nNRILimit"),
                                             nPriceTick = x.Field<int>("nPriceTick"),
                                             sSeries = x.Field<string>("sSeries"),
                                             nStrikePrice = x.Field<string>("nStrikePrice"),
                                             nAssetToken = x.Field<int>("nAssetToken"),
                                             nToken = x.Field<int>("nToken"),
                                             nSPOS = x.Field<int>("nSPOS"),
                                             nPOS = x.Field<int>("nPOS"),
                                             nSpread = x.Field<int>("nSpread"),
                                             sISINCode = x.Field<string>("sISINCode"),
                                             sGlobalNormalFlag = x.Field<string>("sGlobalNormalFlag"),
                                             nExpiryDate1 = x.Field<string>("nExpiryDate1"),
                                             nStrikePrice1 = x.Field<string>("nStrikePrice1"),
                                             nExpiryDate2 = x.Field<string>("nExpiryDate2"),
                                             nFIIFlag = x.Field<int>("nFIIFlag"),
                                             nMarginTypeIndicator = x.Field<int>("nMarginTypeIndicator"),
                                             nAVMBuyMargin = x.Field<int>("nAVMBuyMargin"),
                                             nAVMSellMargin = x.Field<int>("nAVMSellMargin"),
                                             nPriceNum = x.Field<int>("nPriceNum"),
                                             nPriceDen = x.Field<int>("nPriceDen"),
                                             nIsAsset = x.Field<int>("nIsAsset"),
                                             nIntrinsicValue = x.Field<int>("nIntrinsicValue"),
                                             nIsIndex = x.Field<int>("nIsIndex"),
                                             nFOExists = x.Field<int>("nFOExists"),
                                             nCoCode = x.Field<int>("nCoCode"),
                                             nSectorCode = x.Field<int>("nSectorCode"),
                                             nOtherExchToken = x.Field<int>("nOtherExchToken"),
                                             sSector = x.Field<string>("sSector"),
                                             nExpiryMonth = x.Field<int>("nExpiryMonth"),
                                             nIsSIP = x.Field<int>("nIsSIP")

                                         }).ToList();


                    HttpContext.Current.Cache.Add("LookupDataList", lstLookupDataList, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration,
                    System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.NotRemovable, null);

                }
                else
                {
                    // The cached list itself is returned, not a copy, so callers that change it
                    // change what every later caller sees.
                    lstLookupDataList = (List<LookupData>)HttpContext.Current.Cache["LookupDataList"];
                }
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("DataFetcher.cs", "LoadLookupDataList", ex);
            }
            return lstLookupDataList;
        }


        /// <summary>
        /// Returns the lookup rows whose stored nMarketSegmentId equals the given id. Each id is
        /// cached under its own key, for example "ScripMaster_5" for id 5, so every segment is
        /// filtered only once.
        /// </summary>
        public static DataTable GetScripMaster(int intMappedMarketSegmentId)
        {
            DataTable dtScripMaster = new DataTable();
            try
            {
                string strScripMasterMainCacheKey = "ScripMaster_" + intMappedMarketSegmentId;
                if (HttpContext.Current.Cache[strScripMasterMainCacheKey] == null)
                {
                    DataSet dsLoadLookupData = LoadLookupData();

                    var queryScripMasterDatarow = from x in dsLoadLookupData.Tables[0].AsEnumerable()
                                                  where x.Field<int>("nMarketSegmentId").Equals(intMappedMarketSegmentId)
                                                  select x;
                    // CopyToDataTable throws when the sequence is empty, so the copy happens only
                    // when rows match. If none do, the empty, column-less DataTable is cached, and
                    // later calls for that id get it without filtering again.
                    if (queryScripMasterDatarow != null && queryScripMasterDatarow.Count() > 0)
                    {
                        dtScripMaster = queryScripMasterDatarow.CopyToDataTable();
                    }

                    HttpContext.Current.Cache.Add(strScripMasterMainCacheKey, dtScripMaster, null,
                            System.Web.Caching.Cache.NoAbsoluteExpiration,
                            System.Web.Caching.Cache.NoSlidingExpiration,
                            System.Web.Caching.CacheItemPriority.NotRemovable, null);

                }
                else
                {
                    dtScripMaster = (DataTable)HttpContext.Current.Cache[strScripMasterMainCacheKey];
                }
                return dtScripMaster;
            }
            catch (Exception ex)
            {
                // An exception here, such as Tables[0] missing after a failed root load, returns
                // the empty table without caching it.
                ErrorLogInfo.WriteWCFErrorLog("DataFetcher.cs", "GetScripMaster", ex);
            }

            return dtScripMaster;
        }

        /// <summary>
        /// Works like GetScripMaster but keeps the rows whose stored segment id is 1 or 8. All of
        /// them are cached together under one fixed key.
        /// </summary>
        public static DataTable GetScripMasterOfCMOTSSegments()
        {
            DataTable dtScripMaster = new DataTable();
            try
            {
                string strScripMasterMainCacheKey = "ScripMaster_CMOTSSegments";
                if (HttpContext.Current.Cache[strScripMasterMainCacheKey] == null)
                {
                    DataSet dsLoadLookupData = LoadLookupData();

                    var queryScripMasterDatarow = from x in dsLoadLookupData.Tables[0].AsEnumerable()
                                                  where (x.Field<int>("nMarketSegmentId").Equals(1) || x.Field<int>("nMarketSegmentId").Equals(8))
                                                  select x;
                    // This guard is needed for the same reason as in GetScripMaster. An empty
                    // match is cached as a column-less table.
                    if (queryScripMasterDatarow != null && queryScripMasterDatarow.Count() > 0)
                    {
                        dtScripMaster = queryScripMasterDatarow.CopyToDataTable();
                    }

                    HttpContext.Current.Cache.Add(strScripMasterMainCacheKey, dtScripMaster, null,
                            System.Web.Caching.Cache.NoAbsoluteExpiration,
                            System.Web.Caching.Cache.NoSlidingExpiration,
                            System.Web.Caching.CacheItemPriority.NotRemovable, null);


                }
                else
                {
                    dtScripMaster = (DataTable)HttpContext.Current.Cache[strScripMasterMainCacheKey];
                }
                return dtScripMaster;
            }
            catch (Exception ex)
            {
                ErrorLogInfo.WriteWCFErrorLog("DataFetcher.cs", "GetScripMasterOfCMOTSSegments", ex);
            }

            return dtScripMaster;
        }


        /// <summary>
        /// Replaces the contents of tbl_EQSIPScripMaster with the scheme scrips returned by
        /// stp_WAEQSIPGetScripsForScheme from the web-admin database. Only the second result table
        /// is used. If the procedure returns fewer than two tables, or the second one has no rows,
        /// the target table is left untouched.
        /// </summary>
        public static void EQSIPAPIScripMaster()
        {
            try
            {
                // The source rows come from the web-admin connection, but the copy is written
                // through the ODIN connection that the lookup procedure also uses.
                Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                var dsEQSIPSchemeScrip = db.ExecuteDataSet("stp_WAEQSIPGetScripsForScheme");
                if (dsEQSIPSchemeScrip != null && dsEQSIPSchemeScrip.Tables.Count > 1 && dsEQSIPSchemeScrip.Tables[1].Rows.Count > 0)
                {
                    DataTable dtScripMaster = new DataTable();
                    // The columns are added in a fixed order: segment id, series, symbol.
                    // SqlBulkCopy has no ColumnMappings here, so it maps columns by position, and
                    // the first three columns of tbl_EQSIPScripMaster must follow the same order.
                    DataColumn dc = new DataColumn("nMarketSegmentId", typeof(int));
                    dtScripMaster.Columns.Add(dc);
                    dc = new DataColumn("sSeries", typeof(string));
                    dtScripMaster.Columns.Add(dc);
                    dc = new DataColumn("sSymbol", typeof(string));
                    dtScripMaster.Columns.Add(dc);

                    foreach (DataRow dr in dsEQSIPSchemeScrip.Tables[1].Rows)
                    {
                        DataRow newDataRow = dtScripMaster.NewRow();
                        // nExchangeId is stored as the segment id. A null or non-numeric value
                        // makes Convert.ToInt32 throw before any connection opens, so the table is
                        // not truncated and the error is logged.
                        newDataRow["nMarketSegmentId"] = Convert.ToInt32(dr["nExchangeId"].ToString());
                        newDataRow["sSeries"] = dr["sSeries"].ToString();
                        newDataRow["sSymbol"] = dr["sSymbol"].ToString();
                        dtScripMaster.Rows.Add(newDataRow);
                        dtScripMaster.AcceptChanges();
                    }
                    // Truncation happens only when at least one row is ready to copy, so an empty
                    // result never clears the table.
                    if (dtScripMaster.Rows.Count > 0)
                    {
                        using (SqlConnection sqlConnection1 = new SqlConnection())
                        {
                            sqlConnection1.ConnectionString = GenericConfigManager.ODIN_CONN_STRING;
                            sqlConnection1.Open();
                            // Truncate and bulk insert run in one transaction: if WriteToServer fails,
                            // disposing the connection rolls the truncate back, and a concurrent
                            // refresh waits on the truncated table until this one commits.
                            SqlTransaction objTransaction = sqlConnection1.BeginTransaction();
                            SqlBulkCopy objbulk = new SqlBulkCopy(sqlConnection1, SqlBulkCopyOptions.Default, objTransaction);
                            objbulk.DestinationTableName = "tbl_EQSIPScripMaster";

                            // Truncate Table with sqlcommand
                            var sqlCmd = new SqlCommand("TRUNCATE TABLE tbl_EQSIPScripMaster;", sqlConnection1, objTransaction);
                            sqlCmd.ExecuteNonQuery();

                            // WriteToServer runs inside the same transaction as the truncate, so
                            // until Commit, readers outside the transaction never see an empty
                            // table.
                            objbulk.WriteToServer(dtScripMaster);
                            objTransaction.Commit();
                            sqlConnection1.Close();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and never reach LoadLookupData, which goes on to run
                // the lookup procedure anyway.
                ErrorLog.WriteLog(@"UniversalLoopup.cs", "EQSIPAPIScripMaster", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        #endregion
        #endregion Universal Lookup
    }
}

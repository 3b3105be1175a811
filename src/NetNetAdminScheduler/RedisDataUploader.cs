/*
 * Keeps a cache service filled with user-related data from the admin database, sending it in
 * batches and resuming from a stored position. StartProcessing registers a JSON converter for each
 * upload type, starts one background consumer thread, queues the pending uploads read from a
 * control table, and then re-reads that table on a timer. The consumer takes queued RedisUpload
 * items one at a time, loads their rows, converts each batch of 100 with the registered converter
 * and posts it, writing the status and last uploaded nId back after every batch. When a sync flag
 * is ON, template user passwords are first copied from each template's own database into the local
 * one. WARedisDataSync is a separate entry point that runs pending template, column preference and
 * column detail syncs and marks the ones that succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FT.AdminBL;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;

namespace NetNetAdminScheduler
{
    /// <summary>
    /// All state here is static and shared by the timer callback, the consumer thread and outside
    /// callers of Enqueue, UpdateStatus and WARedisDataSync.
    /// </summary>
    public static class RedisDataUploader
    {
        /// <summary>
        /// Unbounded producer/consumer queue: the control-table reader and Enqueue add to it, and
        /// the single thread in ProcessQueue drains it in order.
        /// </summary>
        private static readonly BlockingCollection<RedisUpload> _messageQueue = new BlockingCollection<RedisUpload>();
        /// <summary>
        /// Maps each upload type to the function that turns a batch of rows into a JSON string; it
        /// is filled once by createRedisUploadsList and then only read by the consumer thread,
        /// without a lock.
        /// </summary>
        public static Dictionary<RedisUploadType, Func<DataTable, string>> dictRedisUploads = new Dictionary<RedisUploadType, Func<DataTable, string>>();
        /// <summary>
        /// Held in a static field so the timer stays referenced and is not garbage collected while
        /// the scheduler runs.
        /// </summary>
        public static Timer tScheduler;
        /// <summary>
        /// Serializes UploadInitialRecords, so the startup read and overlapping timer ticks never
        /// read the control table and queue items at the same time.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Order matters here: converters are registered before the consumer starts, the consumer
        /// starts before anything is queued, and the timer is created only after the first full
        /// read returns.
        /// </summary>
        public static void StartProcessing()
        {
            try
            {
                // Uses Dictionary.Add, so a second StartProcessing call throws on the duplicate
                // keys and is only logged, before another consumer thread or timer can be created.
                createRedisUploadsList();
                // Background thread, so it does not keep the process alive; it waits inside
                // GetConsumingEnumerable for as long as the process runs.
                var thread = new Thread(ProcessQueue) { IsBackground = true };
                thread.Start();

                // -1 is passed unchanged to the control-table procedure for the startup read;
                // timer ticks pass 1 instead.
                UploadInitialRecords(-1);
                // Due time and period are both the configured interval, so the first tick comes
                // one interval after the startup read; a tick that fires while a read holds the
                // lock waits for it.
                tScheduler = new Timer(OnTimerEvent, null, ConfigManager.NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL, ConfigManager.NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisUploader.cs", "StartProcessing", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        /// <summary>
        /// Registers one converter per upload type; UserMigration and User share GetUserData, so
        /// both send the same JSON shape.
        /// </summary>
        public static void createRedisUploadsList()
        {
            dictRedisUploads.Add(RedisUploadType.Contact, RedisJSONCreator.GetContactUploadData);
            dictRedisUploads.Add(RedisUploadType.UserMigration, RedisJSONCreator.GetUserData);
            dictRedisUploads.Add(RedisUploadType.UserTemplateMapping, RedisJSONCreator.GetUserTemplateMappingData);
            dictRedisUploads.Add(RedisUploadType.User, RedisJSONCreator.GetUserData);
            dictRedisUploads.Add(RedisUploadType.ProductAllowed, RedisJSONCreator.GetUserProductAllowedData);
            dictRedisUploads.Add(RedisUploadType.SecondLevelAuth, RedisJSONCreator.GetSecLevelAuthData);
        }

        public static void UploadInitialRecords(int type)
        {
            try
            {
                // The lock covers only the optional password sync and the reading and queueing of
                // control rows; the uploads themselves run later on the consumer thread, outside
                // it.
                lock (locker)
                {
                    Database dbUser = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                    // The same flag also makes GetUserData pass true to FillUserData, so the
                    // password sync and that user upload setting switch on together.
                    if (ConfigManager.REDIS_WADATA_SYNC_FLAG == "ON")
                    {
                        //code added for local DB sync with ODIN data. WHlocal db will have updated data after local DB sync. WAWS post sync data upload will do before actual redis upload
                        SyncRedisDataForTemplateUsers(dbUser);
                    }
                    // Each row of the first table describes one pending upload: its transaction
                    // id, its resume position and its type name.
                    DataSet ds = dbUser.ExecuteDataSet("stp_WAGetRedisControlDetails", type);
                    if (ds != null && ds.Tables.Count > 0
                        && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            RedisUpload redisUpload = new RedisUpload();
                            redisUpload.TransactionId = dr["sTransactionId"].ToString();
                            // Starting position for this upload, passed back to the procedure that
                            // selects its rows in GetDataToUpload.
                            redisUpload.UploadedTill = Convert.ToInt32(dr["nProcessedCount"]);
                            RedisUploadType eRedisUploadType;
                            // A type name that does not parse leaves UploadType at the enum's
                            // default value; the item is still queued, and the consumer reports a
                            // failure if no converter is registered for that value.
                            if (Enum.TryParse(dr["sUploadType"].ToString(), out eRedisUploadType))
                            {
                                redisUpload.UploadType = eRedisUploadType;
                            }
                            // Only queues the item; the upload itself happens later in
                            // ProcessQueue.
                            Enqueue(redisUpload);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisUploader.cs", "UploadInitialRecords", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        // WAWS sync data till download data complete, dowload time will be less as local db template user data will be less. Copy WADealer only Login pwd, grpID*UserID, lastmodified which is greater for each template.
        private static void SyncRedisDataForTemplateUsers(Database dbUser)
        {
            // Template ids come from the comma-separated config value or, when that is blank, from
            // every template the admin database lists; e.g. "12,,15" gives three entries and the
            // empty middle one is skipped below.
            try
            {
                List<string> lstTemplateId = new List<string>();
                string strTemplateIdStr = ConfigManager.REDIS_WADATA_SYNC_SITEMPLATE;
                if (strTemplateIdStr.Trim() == "")
                {
                    DataSet dsTemplate = dbUser.ExecuteDataSet("stp_WAGetAllTemplatesName");
                    if (dsTemplate != null && dsTemplate.Tables.Count > 0
                        && dsTemplate.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < dsTemplate.Tables[0].Rows.Count; i++)
                        {
                            lstTemplateId.Add(dsTemplate.Tables[0].Rows[i]["sTemplateId"].ToString());
                        }
                    }
                }
                else
                {
                    lstTemplateId = strTemplateIdStr.Split(',').ToList();
                }
                for (int i = 0; i < lstTemplateId.Count(); i++)
                {
                    // Per-template try, so one template's failure is logged with its id and the
                    // loop moves on to the next template.
                    try
                    {
                        // Reuses the config string variable as the current id so the catch below
                        // can log which template failed.
                        strTemplateIdStr = lstTemplateId[i];
                        if (strTemplateIdStr.Trim() == "")
                        {
                            continue;
                        }
                        // The first table gives the last password sync time, the second the
                        // template's own connection string and the sOMIP value; both must have a
                        // row before anything is copied.
                        DataSet ds = dbUser.ExecuteDataSet("stp_WAGetRedisLastSyncTime", strTemplateIdStr);
                        if (ds != null && ds.Tables.Count > 0
                            && ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count > 0)
                        {
                            // A blank connection string skips the copy but not the prepare step
                            // further down.
                            string strOCODINDBConnStr = Convert.ToString(ds.Tables[1].Rows[0]["sOCOdinDSNString"]);
                            if (strOCODINDBConnStr.Trim() != "")
                            {
                                Database odinDbUser = DatabaseFactory.CreateDatabase(strOCODINDBConnStr, true);
                                // Fetches from the template's own database the password rows for
                                // the stored sync time, which is passed as text.
                                DataSet dsSync = odinDbUser.ExecuteDataSet("stp_ODINGetRedisLastSyncPwd", Convert.ToString(ds.Tables[0].Rows[0]["dtPwdSyncTime"]));
                                if (dsSync != null && dsSync.Tables.Count > 0
                                    && dsSync.Tables[0].Rows.Count > 0)
                                {
                                    DataTable dtPwdSyncData = dsSync.Tables[0];
                                    // Bulk-copies those rows into a staging table in the admin
                                    // database; only the four mapped columns are written.
                                    using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(GenericConfigManager.WEBADMIN_CONN_STRING))
                                    {
                                        bulkCopy.DestinationTableName = "dbo.tbl_WABulkRedisLastSyncPwd";
                                        bulkCopy.ColumnMappings.Add("sLoginUserId", "sLoginUserId");
                                        bulkCopy.ColumnMappings.Add("sLoginGroupId", "sLoginGroupId");
                                        bulkCopy.ColumnMappings.Add("sODINPassword", "sODINPassword");
                                        bulkCopy.ColumnMappings.Add("nLastModifiedTime", "nLastModifiedTime");

                                        // 0 removes the bulk copy time limit, so a large copy is
                                        // not cut off; rows are sent to the server 5000 at a time.
                                        bulkCopy.BulkCopyTimeout = 0;
                                        bulkCopy.BatchSize = 5000; // moderate value
                                        bulkCopy.WriteToServer(dtPwdSyncData);
                                        bulkCopy.Close();
                                    }
                                    // Processes the staged rows for this template; it runs only
                                    // when password rows were found and copied.
                                    dbUser.ExecuteNonQuery("stp_WAProcessRedisLastSyncPwd", strTemplateIdStr, Convert.ToString(ds.Tables[1].Rows[0]["sOMIP"]));
                                }
                            }
                        }
                        // Runs for every non-blank template id that got this far without throwing,
                        // even when no password rows were found.
                        dbUser.ExecuteNonQuery("stp_WAPrepareRedisSyncData", strTemplateIdStr);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog("RedisUploader.cs", "SyncRedisDataForTemplateUsers Template: " + strTemplateIdStr, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex2);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisUploader.cs", "SyncRedisDataForTemplateUsers", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it blocks on the lock while a previous read is
        /// still running.
        /// </summary>
        private static void OnTimerEvent(Object state)
        {
            try
            {
                UploadInitialRecords(1);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisUploader.cs", "OnTimerEvent", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }

        /// <summary>
        /// Public so other code can queue uploads directly; the collection is unbounded, so this
        /// does not wait, and the TryAdd result is ignored.
        /// </summary>
        public static void Enqueue(RedisUpload redisUpload)
        {
            _messageQueue.TryAdd(redisUpload);
        }

        /// <summary>
        /// Runs on the background thread for the life of the process; Wait() makes uploads run
        /// strictly one at a time, in queue order.
        /// </summary>
        private static void ProcessQueue()
        {
            foreach (var item in _messageQueue.GetConsumingEnumerable())
            {
                Common.AddStatusToScreen(String.Format("Redis Data Processing for Upload Type: {0} Started...", item.UploadType.ToString()),
                            System.Drawing.Color.Black);

                UploadDataTableToRedis(item).Wait();
            }
        }
        /// <summary>
        /// Uploads one queued item: it looks up the converter, loads rows from the resume position,
        /// and posts them in batches of 100 until all are sent or one fails, checkpointing through
        /// UpdateStatus after each batch. An empty row set ends the method with no post and no
        /// status update.
        /// </summary>
        private async static Task UploadDataTableToRedis(RedisUpload redisUpload)
        {
            try
            {
                Func<DataTable, string> JSONConverterMethod;
                // A type with no registered converter, such as an unparsed name, is reported as
                // failed and gets no status update.
                dictRedisUploads.TryGetValue(redisUpload.UploadType, out JSONConverterMethod);
                if (JSONConverterMethod == null)
                {
                    Common.AddStatusToScreen(String.Format("Redis Data Processing for Upload Type: {0} Failed", redisUpload.UploadType.ToString()),
                            System.Drawing.Color.Red);
                    ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis", "Json converter method Not Found for Upload Type: " + redisUpload.UploadType);
                    return;
                }
                // Returns an empty table when there are no rows or the query fails, which skips
                // the whole loop below.
                DataTable dtData = GetDataToUpload(redisUpload.UploadType, redisUpload.TransactionId, redisUpload.UploadedTill);

                int intBatchSize = 100;
                // Starts at the queued position, so a first batch that fails writes the old
                // position back unchanged.
                int intProcessedTill = redisUpload.UploadedTill;
                int intRowsCount = 0;

                NodeResponse response;

                // The hash key is derived from the upload type name and is sent with every batch
                // of this item.
                string sHashKey = FT.UserBL.Redis.CommonMethod.GetHashKey(redisUpload.UploadType.ToString());
                string sRedisURL = ConfigManager.CACHE_SERVICE_URL + "uploadTypeData";
                if (dtData != null && dtData.Rows.Count > 0)
                {
                    ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis", "Upload Type Start: " + redisUpload.UploadType);
                    int intStartIndex = 0;
                    intRowsCount = dtData.Rows.Count;
                    RedisUploadEvents eStatus = RedisUploadEvents.INPROGRESS;
                    // The batch window is [intStartIndex, intEndIndex); e.g. 250 rows give windows
                    // 0-100, 100-200 and 200-300, the last holding rows 200 to 249, and the third
                    // success sees 300 >= 250 and completes.
                    int intEndIndex = intRowsCount > intBatchSize ? intBatchSize : intRowsCount;
                    while (eStatus == RedisUploadEvents.INPROGRESS)
                    {
                        // Copies only the current window into a new table for the converter; the
                        // loop continues only while the window start is below the row count, so
                        // the batch is never empty.
                        DataTable dtBatch = dtData.AsEnumerable().Where((row, index) => index >= intStartIndex && index < intEndIndex).CopyToDataTable();
                        string JSONData = JSONConverterMethod(dtBatch);
                        // An empty string from the converter, which it also returns after its own
                        // error, stops the upload as failed.
                        if (!string.IsNullOrWhiteSpace(JSONData))
                        {
                            // Request body: the type name, the hash key and the batch JSON as a
                            // string value, not as a nested array.
                            JObject json = new JObject();
                            json.Add("type", redisUpload.UploadType.ToString());
                            json.Add("key", sHashKey);
                            json.Add("value", JSONData);

                            response = await RestClientHelper.PostAsync<NodeResponse>(sRedisURL, json);
                            if (response != null)
                            {
                                if (response.isSuccess)
                                {
                                    // The window moves only on success; completion is tested
                                    // against the old end before it moves, so exactly 100 rows
                                    // finish in one batch.
                                    intStartIndex = intEndIndex;
                                    if (intEndIndex >= intRowsCount)
                                    {
                                        eStatus = RedisUploadEvents.COMPLETED;
                                    }
                                    // The checkpoint is the nId of the batch's last row, not a row
                                    // count, so the uploaded data must carry an nId column.
                                    intProcessedTill = Convert.ToInt32(dtBatch.Rows[dtBatch.Rows.Count - 1]["nId"]);
                                    intEndIndex = intStartIndex + intBatchSize;
                                }
                                else if (response.code == "e-103") //This error code comes when response of URL comes other than 200
                                {
                                    // The e-103 code and any other unsuccessful code are handled
                                    // the same way: the upload stops as failed and the code,
                                    // message and URL are logged.
                                    eStatus = RedisUploadEvents.FAILED;
                                    ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis",
                                        String.Format("Cache Service Response for UploadType: {0}  with Transaction Id:  {1}  code: {2}  message: {3} url: {4}",
                                                        redisUpload.UploadType.ToString(), redisUpload.TransactionId, response?.code, response?.message, sRedisURL));
                                }
                                else
                                {
                                    eStatus = RedisUploadEvents.FAILED;
                                    ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis",
                                        String.Format("Cache Service Response for UploadType: {0} with Transaction Id: {1} code: {2}  message: {3} url: {4}",
                                                        redisUpload.UploadType.ToString(), redisUpload.TransactionId, response?.code, response?.message, sRedisURL));
                                }
                            }
                            else
                            {
                                // A null response is logged as the service being unavailable or
                                // timed out, and it stops the upload.
                                eStatus = RedisUploadEvents.FAILED;
                                ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis",
                                        String.Format("Cache Service is unAvailable or Service TimeOut for UploadType: {0} with Transaction Id: {1} url: {2}",
                                                        redisUpload.UploadType.ToString(), redisUpload.TransactionId, sRedisURL));
                            }
                        }
                        else
                        {
                            eStatus = RedisUploadEvents.FAILED;
                            ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis", "Blank JSON Data formation for UploadType : "
                                + redisUpload.UploadType.ToString() + " with Transaction Id " + redisUpload.TransactionId);
                        }
                        // On-screen status appears only when the loop ends; batches that are still
                        // in progress show nothing.
                        if (eStatus == RedisUploadEvents.COMPLETED)
                        {
                            Common.AddStatusToScreen(String.Format("Redis Data Processing for Upload Type: {0} Completed", redisUpload.UploadType.ToString()),
                                System.Drawing.Color.Green);
                        }
                        else if (eStatus == RedisUploadEvents.FAILED)
                        {
                            Common.AddStatusToScreen(String.Format("Redis Data Processing for Upload Type: {0} Failed", redisUpload.UploadType.ToString()),
                                System.Drawing.Color.Red);
                        }

                        // Written after every batch, including in-progress ones, so a later run
                        // resumes after the last successful nId; a failure writes the last good
                        // position together with the failed status.
                        UpdateStatus(redisUpload.UploadType, redisUpload.TransactionId, (int)eStatus, intProcessedTill);
                    }
                    ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis", "Upload Type End: " + redisUpload.UploadType);
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a missing nId column, is logged and shown as failed, with
                // no status written for that batch.
                ErrorLog.WriteLog("RedisUploader.cs", "UploadDataTableToRedis", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                Common.AddStatusToScreen(String.Format("Redis Data Processing for Upload Type: {0} Failed", redisUpload.UploadType.ToString()),
                            System.Drawing.Color.Red);
            }
        }

        /// <summary>
        /// Always returns a table, which is empty when there are no rows or the query fails, so
        /// callers need no null check.
        /// </summary>
        private static DataTable GetDataToUpload(RedisUploadType UploadType, string TransactionId, int intUploadedTill)
        {
            DataTable dtData = new DataTable();
            try
            {
                Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataSet ds = db.ExecuteDataSet("stp_WAGetRedisUploadTypeDetails", UploadType.ToString(), TransactionId, intUploadedTill);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    dtData = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisUploader.cs", "GetDataToUpload", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return dtData;
        }

        /// <summary>
        /// Records the status and position for one upload type and transaction; it returns false
        /// only when the procedure call throws, and the caller in this file ignores the result.
        /// </summary>
        public static bool UpdateStatus(RedisUploadType UploadType, string TransactionId, int intstatus, int intUploadedTill)
        {
            bool blnstatus = false;
            try
            {
                Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                db.ExecuteNonQuery("stp_WAUpdateRedisUploadTypeStatus", UploadType.ToString(), TransactionId, intstatus, intUploadedTill);
                blnstatus = true;
            }
            catch (Exception ex)
            {
                blnstatus = false;
                ErrorLog.WriteLog("RedisUploader.cs", "UpdateStatus", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return blnstatus;
        }

        /// <summary>
        /// Separate from the queue: when the user-data flag is ON, it syncs each pending event the
        /// status procedure returns and marks only the fully successful ones.
        /// </summary>
        public static void WARedisDataSync()
        {
            try
            {
                if (ConfigManager.USER_DATA_IN_REDIS_FLAG == "ON")
                {
                    Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                    DataSet ds = db.ExecuteDataSet("stp_WAGetRedisDataSyncStatus");
                    if (ds != null && ds.Tables.Count > 0
                        && ds.Tables[0].Rows.Count > 0)
                    {
                        string strSyncedIds = "";
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            Common.AddStatusToScreen(String.Format("Redis sync for {0} has started.", dr["sEventName"].ToString()),
                                System.Drawing.Color.Black);
                            // Starts as a failure, so an event id other than 1, 2 or 3 is reported
                            // as failed and never marked.
                            GenericResponse resp = new GenericResponse();
                            resp.ResponseStatus = false;
                            if (dr["nEventId"].ToString() == "1")
                            {
                                resp = RedisDataUpdate.SyncSITemplates();
                            }
                            else if (dr["nEventId"].ToString() == "2")
                            {
                                resp = RedisDataUpdate.SyncColumnPreference();
                            }
                            else if (dr["nEventId"].ToString() == "3")
                            {
                                resp = RedisDataUpdate.SyncColumnDetails(null, false);
                            }
                            // Success also needs zero failed records; a partial sync leaves the
                            // event pending for the next call.
                            if (resp.ResponseStatus && resp.FailedRecords == 0)
                            {
                                // E.g. events 1 and 3 succeeding give "1,3,", and the trailing
                                // comma is trimmed before the call below.
                                strSyncedIds += dr["nEventId"].ToString() + ",";
                                Common.AddStatusToScreen(String.Format("Redis sync for {0} has completed.", dr["sEventName"].ToString()),
                                    System.Drawing.Color.Green);
                            }
                            else
                            {
                                Common.AddStatusToScreen(String.Format("Redis sync for {0} has failed.", dr["sEventName"].ToString()),
                                    System.Drawing.Color.Red);
                            }
                        }
                        if (strSyncedIds.Length > 0)
                        {
                            // Called once for all succeeded ids; the data set it returns is not
                            // used.
                            db.ExecuteDataSet("stp_WASetRedisDataSyncStatus", strSyncedIds.TrimEnd(",".ToCharArray()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisDataUpdate.cs", "StartProcessing", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
    }
    /// <summary>
    /// One queued upload: its type, the transaction id from the control table and the position to
    /// resume from.
    /// </summary>
    public class RedisUpload
    {
        public RedisUploadType UploadType { get; set; }
        public int UploadedTill { get; set; }
        public string TransactionId { get; set; }
    }
}

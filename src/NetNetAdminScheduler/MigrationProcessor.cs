/*
 * Reads pending migration control rows from the admin database and runs a user data migration for
 * each manager IP. StartProcessing starts a background consumer on a blocking queue, loads rows
 * once with type -1, and then a timer reloads them with type 1 at a fixed interval. Each row
 * becomes a MigrationControl on the queue. The consumer posts a start status and hands each item
 * to ProcessItem, which marks the control row, runs the migration, may queue a Redis upload and
 * marks the row again. The migration template dataset is loaded lazily and cached in a shared
 * static field.
 */
using FT.AdminBL;
using FT.GenericBL;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NetNetSL;
namespace NetNetAdminScheduler
{
    /// <summary>
    /// Carries one control row's manager IP and transaction id from the database read to the
    /// consumer thread.
    /// </summary>
    public class MigrationControl
    {
        public string sTransactionId { get; set; }
        public string sManagerIP { get; set; }
    }

    public static class MigrationProcessor
    {
        /// <summary>
        /// Unbounded blocking queue: UploadInitialRecords and Enqueue add items, and the single
        /// thread started in StartProcessing takes them.
        /// </summary>
        private static readonly BlockingCollection<MigrationControl> _messageQueue = new BlockingCollection<MigrationControl>();
        public static Timer tScheduler;
        /// <summary>
        /// Cached template dataset. It stays null until a load returns at least one row, so a
        /// failed or empty load is tried again on the next call.
        /// </summary>
        public static DataSet dsUserDataMigration = null;
        public static void StartProcessing()
        {
            // The consumer starts before the first load, so items are taken as soon as they are
            // added. As a background thread it does not keep the process alive.
            var processThread = new Thread(ProcessQueue) { IsBackground = true };
            processThread.Start();

            UploadInitialRecords(-1);
            // The timer is kept in a static field so it stays referenced and keeps firing. Due
            // time and period are the same interval, so the first tick comes one interval after
            // start.
            tScheduler = new Timer(OnTimerMigrationEvent, null, ConfigManager.NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL, ConfigManager.NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL);
        }
        /// <summary>
        /// Timer callback on a thread-pool thread; exceptions are logged here as well as inside
        /// UploadInitialRecords.
        /// </summary>
        private static void OnTimerMigrationEvent(object state)
        {
            try
            {
                UploadInitialRecords(1);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MigrationProcessor.cs", "OnTimerMigrationEvent", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        /// <summary>
        /// Runs stp_WAGetMigrationControlDetails with the given type and enqueues one item per
        /// returned row. An empty result enqueues nothing, and a database error is only logged.
        /// </summary>
        public static void UploadInitialRecords(int type)
        {
            try
            {
                Database dbNetNetAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                var ds = dbNetNetAdmin.ExecuteDataSet("stp_WAGetMigrationControlDetails", type);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        Enqueue(new MigrationControl
                        {
                            sManagerIP = dr["sManagerIP"].ToString(),
                            sTransactionId = dr["sTransactionId"].ToString(),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MigrationProcessor.cs", "UploadInitialRecords", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        public static void Enqueue(MigrationControl message)
        {
            // On an unbounded collection TryAdd fails only after adding has been completed, and
            // its result is not checked.
            _messageQueue.TryAdd(message);
        }
        private static void ProcessQueue()
        {
            // Blocks while the queue is empty and loops for the life of the thread.
            foreach (var item in _messageQueue.GetConsumingEnumerable())
            {
                Common.AddStatusToScreen($"BOD Process for Manager IP: {item.sManagerIP} Started..", Color.Black);
                // ProcessItem is async void, so this call returns at its first incomplete await,
                // and the next item can start before the previous migration finishes.
                ProcessItem(item);
            }
        }
        /// <summary>
        /// Runs one manager's migration. objResponse gathers status and messages but is never
        /// returned, so outcomes reach the user only through screen status and the error log.
        /// </summary>
        private static async void ProcessItem(MigrationControl migrationcontrol)
        {

            RestGenericResponse objResponse = new RestGenericResponse();
            try
            {
                string sManagerIP = migrationcontrol.sManagerIP;
                string sTransactionId = migrationcontrol.sTransactionId;
                DataSet dsMigrationTemplate = FillMigrationTemplateDataSet();
                if (dsMigrationTemplate != null && dsMigrationTemplate.Tables.Count > 0 && dsMigrationTemplate.Tables[0].Rows.Count > 0)
                {
                    MigrationTemplate oMigrationTemplate = new MigrationTemplate(dsMigrationTemplate, sManagerIP);
                    if (oMigrationTemplate != null)
                    {
                        Database dbNetNetAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                        // Marks the control row with 2 and 'U' before the migration runs.
                        dbNetNetAdmin.ExecuteNonQuery("stp_WAInsertUpdateMigrationControl", sTransactionId, sManagerIP, 2, 'U');

                        // A false ResponseStatus is shown as completed with no records, not as a
                        // failure.
                        objResponse = await UserDataFetcher.MigrateUserDataManagerWise(oMigrationTemplate, sManagerIP, false, sTransactionId);

                        if (objResponse.ResponseStatus)
                        {
                            Common.AddStatusToScreen($"BOD Process for Manager IP: {sManagerIP} Completed", Color.Green);
                            if (ConfigManager.USER_DATA_IN_REDIS_FLAG == "ON") 
                            {
                                RedisUpload objRedisUpload = new RedisUpload
                                {
                                    TransactionId = objResponse.ResponseObject.ToString(),
                                    UploadedTill = 0,
                                    UploadType = RedisUploadType.UserMigration
                                };
                                // Sets the Redis upload status to INPROGRESS at position 0 first,
                                // and queues the upload only if that update succeeds. The upload
                                // is keyed by the id the migration returned, not by
                                // sTransactionId.
                                if (RedisDataUploader.UpdateStatus(RedisUploadType.UserMigration, objResponse.ResponseObject.ToString(), (int)RedisUploadEvents.INPROGRESS, 0))
                                {
                                    RedisDataUploader.Enqueue(objRedisUpload);
                                }
                            }
                        }
                        else
                        {
                            Common.AddStatusToScreen($"BOD Process for Manager IP: {sManagerIP} Completed with No Records", Color.Green);
                        }
                        // Runs after both migration outcomes, but is skipped if any earlier step
                        // throws.
                        dbNetNetAdmin.ExecuteNonQuery("stp_WAInsertUpdateMigrationControl", sTransactionId, sManagerIP, 3, 'D');
                    }
                    else
                    {
                        Common.AddStatusToScreen($"BOD Process for Manager IP: {sManagerIP} Failed", Color.Red);
                        objResponse.ResponseStatus = false;
                        objResponse.Messages.Add("Manager IP= " + sManagerIP + " does not exist in General Config Template");
                    }
                }
                else
                {
                    // Reached when the template dataset is null or has no rows.
                    Common.AddStatusToScreen($"BOD Process for Manager IP: {migrationcontrol.sManagerIP} Failed", Color.Red);
                    objResponse.ResponseStatus = false;
                    objResponse.Messages.Add("General Template Config Name Not found in WebAdmin Database");
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above ends here, so the control row keeps whatever
                // status it had last.
                Common.AddStatusToScreen($"BOD Process for Manager IP: {migrationcontrol.sManagerIP} Failed", Color.Red);
                objResponse.ResponseStatus = false;
                objResponse.Messages.Add("Error Occured While Processing Your Request.");
                ErrorLog.WriteLog("MigrationProcessor.cs", "ProcessItem", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
        /// <summary>
        /// Returns the cached template dataset and loads it by the configured template name only
        /// while the cache is empty. It returns null if no load has produced rows yet or if the
        /// load throws.
        /// </summary>
        public static DataSet FillMigrationTemplateDataSet()
        {
            try
            {
                if (dsUserDataMigration == null)
                {
                    var objGenericResponse = UserMigrationTemplate.GetUserDataMigrationTemplateDetails(ConfigManager.USER_DATA_MIGRATION_TEMPLATE_NAME);
                    if (objGenericResponse.ResponseStatus && objGenericResponse.ResponseDataset != null && objGenericResponse.ResponseDataset.Tables.Count > 0 && objGenericResponse.ResponseDataset.Tables[0].Rows.Count > 0)
                    {
                        dsUserDataMigration = objGenericResponse.ResponseDataset;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MigrationProcessor.cs", "FillMigrationTemplateDataSet", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return dsUserDataMigration;
        }
    }
}

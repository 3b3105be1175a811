/*
 * Replays the cache requests that SyncToCache stored in WebAdmin after a failed post, using one
 * background consumer thread fed by a queue. Enqueue adds an event, and the thread started by
 * StartProcessing takes events one at a time. It runs a full replay pass for each event, so passes
 * on that thread never overlap. Queued events are handled only once StartProcessing has run.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Threading;
using FT.AdminBL;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace NetNetAdminScheduler
{
    /// <summary>
    /// Replays the cache requests stored in WebAdmin when they failed, once per item queued (Redis connected again)
    /// </summary>
    public static class RedisFailedRequestUpdater
    {
        /// <summary>
        /// The queue has no bound and the int value is never read: each item just triggers one
        /// pass.
        /// </summary>
        private static readonly BlockingCollection<int> _messageQueue = new BlockingCollection<int>();

        public static void StartProcessing()
        {
            var thread = new Thread(ProcessQueue) { IsBackground = true };
            thread.Start();
        }

        public static void Enqueue(int intEvent)
        {
            _messageQueue.TryAdd(intEvent);
        }

        private static void ProcessQueue()
        {
            // Blocks while the queue is empty; three items queued during a pass give three more
            // passes, and the later ones find only requests that still fail.
            foreach (var item in _messageQueue.GetConsumingEnumerable())
            {
                ReplayFailedRequests();
            }
        }

        private static void ReplayFailedRequests()
        {
            try
            {
                Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataTable dtRequests = db.ExecuteDataSet("stp_WAGetRedisFailedRequests").Tables[0];
                int intReplayed = 0;
                foreach (DataRow dr in dtRequests.Rows)
                {
                    NodeResponse response = RedisDataUpdate.PostToCache(dr["sType"].ToString(), dr["sKey"].ToString(), dr["sValue"].ToString());
                    if (response != null && response.isSuccess)
                    {
                        // A row is deleted only after the cache confirms it, so failed rows stay
                        // for the next pass.
                        db.ExecuteNonQuery("stp_WADeleteRedisFailedRequest", dr["nId"]);
                        intReplayed++;
                    }
                }
                Common.AddStatusToScreen(String.Format("Redis failed requests replayed: {0} of {1}", intReplayed, dtRequests.Rows.Count), System.Drawing.Color.Black);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RedisFailedRequestUpdater.cs", "ReplayFailedRequests", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }
    }
}

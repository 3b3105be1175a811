using System;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NetNetAdminScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FT.AdminBL
{
    /// <summary>
    /// Syncs WebAdmin's SI templates, column preferences and column details to the cache service;
    /// a request the cache service does not take is stored in WebAdmin for replay
    /// </summary>
    public static class RedisDataUpdate
    {
        public static GenericResponse SyncSITemplates()
        {
            return SyncToCache("SITemplate", "stp_WAGetSITemplates");
        }

        public static GenericResponse SyncColumnPreference()
        {
            return SyncToCache("ColumnPreference", "stp_WAGetColumnPreference");
        }

        /// <summary>
        /// The column details of one screen, of all with a null screen name
        /// </summary>
        public static GenericResponse SyncColumnDetails(string strScreenName, bool blnUserWise)
        {
            return SyncToCache("ColumnDetails", "stp_WAGetColumnDetails", strScreenName);
        }

        /// <summary>
        /// Posts one request to the cache service as RedisDataUploader does: null when it can't be reached
        /// </summary>
        public static NodeResponse PostToCache(string strType, string strHashKey, string strJSONData)
        {
            JObject json = new JObject();
            json.Add("type", strType);
            json.Add("key", strHashKey);
            json.Add("value", strJSONData);
            return RestClientHelper.PostAsync<NodeResponse>(ConfigManager.CACHE_SERVICE_URL + "uploadTypeData", json).Result;
        }

        private static GenericResponse SyncToCache(string strType, string strProcedure, params object[] arrValues)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                Database dbWebAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataTable dtData = dbWebAdmin.ExecuteDataSet(strProcedure, arrValues).Tables[0];
                if (dtData.Rows.Count > 0)
                {
                    string strHashKey = FT.UserBL.Redis.CommonMethod.GetHashKey(strType);
                    string strJSONData = JsonConvert.SerializeObject(dtData);
                    NodeResponse response = PostToCache(strType, strHashKey, strJSONData);
                    if (response == null || !response.isSuccess)
                    {
                        dbWebAdmin.ExecuteNonQuery("stp_WAInsertRedisFailedRequest", strType, strHashKey, strJSONData);
                        oGenericResponse.FailedRecords = 1;
                    }
                }
                oGenericResponse.ResponseStatus = true;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                ErrorLog.WriteLog("RedisDataUpdate.cs", "SyncToCache " + strType, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }
    }
}

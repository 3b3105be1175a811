/*
 * Converters that turn a batch of rows into the JSON string the uploader posts for each upload
 * type. The four row-based ones build one JSON object per row, add it to an array and serialize
 * the array; GetUserData hands the whole table to a shared user-data filler. Each returns an empty
 * string when the table has no rows or anything throws, and the uploader treats an empty string as
 * a failed batch, so one bad row fails the whole batch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using FT.GenericBL;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Net.Http;
using FT.UserBL.Redis;

namespace NetNetAdminScheduler
{
    public class RedisJSONCreator
    {
        public static string GetUserTemplateMappingData(DataTable dtData)
        {
            string strJSONData = string.Empty;
            try
            {
                JArray jArray = new JArray();
                foreach (DataRow dr in dtData.Rows)
                {
                    JObject json = new JObject();
                    // Reads the sDealerId column but publishes it under UserId.
                    json.Add("UserId", dr["sDealerId"].ToString());
                    json.Add("TemplateId", dr["sTemplateId"].ToString());
                    jArray.Add(json);
                }
                if (jArray.Count > 0)
                {
                    strJSONData = JsonConvert.SerializeObject(jArray);
                }
            }
            catch (Exception ex)
            {
                strJSONData = string.Empty;
                ErrorLog.WriteLog("RedisJSONCreator.cs", "GetUserTemplateMappingUploadData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return strJSONData;
        }
        public static string GetUserProductAllowedData(DataTable dtData)
        {
            string strJSONData = string.Empty;
            try
            {
                JArray jArray = new JArray();
                foreach (DataRow dr in dtData.Rows)
                {
                    JObject json = new JObject();
                    json.Add("UserId", dr["sUserId"].ToString());
                    // Goes through ToString and Convert.ToInt32, so a DBNull or non-numeric value
                    // throws and the whole batch comes back empty.
                    json.Add("ProductAllowed", Convert.ToInt32(dr["nProductAllowed"].ToString()));
                    jArray.Add(json);
                }
                if (jArray.Count > 0)
                {
                    strJSONData = JsonConvert.SerializeObject(jArray);
                }
            }
            catch (Exception ex)
            {
                strJSONData = string.Empty;
                ErrorLog.WriteLog("RedisJSONCreator.cs", "GetUserProductAllowedUploadData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return strJSONData;
        }
        public static string GetContactUploadData(DataTable dtData)
        {
            string strJSONData = string.Empty;
            try
            {
                JArray jArray = new JArray();
                foreach (DataRow dr in dtData.Rows)
                {
                    JObject json = new JObject();
                    json.Add("UserId", dr["sUserId"].ToString());
                    // The mobile and email columns are read as byte arrays and sent as Base64
                    // text; a DBNull becomes an empty string instead of failing.
                    json.Add("MobileNo", dr["sMobileNo"] != DBNull.Value ? Convert.ToBase64String((byte[])dr["sMobileNo"]) : String.Empty);
                    json.Add("Email", dr["sEmail"] != DBNull.Value ? Convert.ToBase64String((byte[])dr["sEmail"]) : String.Empty);
                    jArray.Add(json);
                }
                if (jArray.Count > 0)
                {
                    strJSONData = JsonConvert.SerializeObject(jArray);
                }
            }
            catch (Exception ex)
            {
                strJSONData = string.Empty;
                ErrorLog.WriteLog("RedisJSONCreator.cs", "GetContactUploadData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return strJSONData;
        }
        public static string GetSecLevelAuthData(DataTable dtData)
        {
            string strJSONData = string.Empty;
            try
            {
                JArray jArray = new JArray();
                foreach (DataRow dr in dtData.Rows)
                {
                    JObject json = new JObject();
                    // The second-level auth details are built by a shared helper and nested as a
                    // JSON object under SecLevAuth, not as a string.
                    SecondLevelAuth sla = CommonMethod.Fill2FAFromDataRow(dr);
                    json.Add("UserId", dr["sUserId"].ToString());
                    json.Add("SecLevAuth", JToken.FromObject(sla));
                    jArray.Add(json);
                }
                if (jArray.Count > 0)
                {
                    strJSONData = JsonConvert.SerializeObject(jArray);
                }
            }
            catch (Exception ex)
            {
                strJSONData = string.Empty;
                ErrorLog.WriteLog("RedisJSONCreator.cs", "GetSecondLevelAuthData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return strJSONData;

        }
        public static string GetUserData(DataTable dtData)
        {
            string strJSONData = string.Empty;
            try
            {
                // This is the same flag that turns on the template password sync before uploads.
                bool isEncryptPwd = ConfigManager.REDIS_WADATA_SYNC_FLAG == "ON";
                strJSONData = CommonMethod.FillUserData(dtData, isEncryptPwd);
            }
            catch (Exception ex)
            {
                strJSONData = string.Empty;
                ErrorLog.WriteLog("RedisJSONCreator.cs", "GetUserData", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return strJSONData;
        }
    }
}

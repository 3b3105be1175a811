/*
 * Helpers for the cache service's user data. GetHashKey builds the key each upload type is stored
 * under, and FillUserData turns a users table into a JSON array of user objects.
 * Fill2FAFromDataRow maps a row's 2FA columns onto a SecondLevelAuth.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FT.UserBL.Redis
{
    /// <summary>
    /// A user's second level authentication (2FA)
    /// </summary>
    public class SecondLevelAuth
    {
        public bool IsEnabled { get; set; }
        public string AuthMode { get; set; }
        public string AuthValue { get; set; }
    }

    public static class CommonMethod
    {
        /// <summary>
        /// The Redis hash key under which the cache service keeps an upload type's records
        /// </summary>
        public static string GetHashKey(string strType)
        {
            // For example, "SITemplate" gives "WebAdmin:SITemplate". RedisDataUpdate posts under
            // this key, and stores failed requests under it too.
            return "WebAdmin:" + strType;
        }

        /// <summary>
        /// The users of the table as a JSON array; the password hashed (SHA-256, Base64) when isEncryptPwd
        /// </summary>
        public static string FillUserData(DataTable dtUsers, bool isEncryptPwd)
        {
            JArray jArray = new JArray();
            foreach (DataRow dr in dtUsers.Rows)
            {
                // A DBNull password becomes empty text through Convert.ToString.
                string strPassword = Convert.ToString(dr["sPassword"]);
                if (isEncryptPwd)
                {
                    using (SHA256 sha = SHA256.Create())
                    {
                        // The Base64 of a 32-byte SHA-256 digest is always 44 characters long.
                        strPassword = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(strPassword)));
                    }
                }
                JObject json = new JObject();
                json.Add("UserId", Convert.ToString(dr["sUserId"]));
                json.Add("GroupId", Convert.ToString(dr["sGroupId"]));
                json.Add("UserName", Convert.ToString(dr["sUserName"]));
                json.Add("ManagerIP", Convert.ToString(dr["sManagerIP"]));
                // Convert.ToInt32 throws on DBNull, so one row without a category aborts the whole
                // method.
                json.Add("CategoryId", Convert.ToInt32(dr["nCategoryId"]));
                json.Add("MemberId", Convert.ToString(dr["sMemberId"]));
                json.Add("PAN", Convert.ToString(dr["sPAN"]));
                json.Add("Password", strPassword);
                json.Add("TemplateId", Convert.ToString(dr["sTemplateId"]));
                jArray.Add(json);
            }
            // An empty table gives an empty string, not "[]", so callers must test for empty
            // before using the result as JSON.
            return jArray.Count > 0 ? JsonConvert.SerializeObject(jArray) : string.Empty;
        }

        public static SecondLevelAuth Fill2FAFromDataRow(DataRow dr)
        {
            // Convert.ToBoolean throws on DBNull, so a row without b2FAEnabled fails. A bit column
            // arrives as bool, and "True" or "False" text also converts.
            return new SecondLevelAuth
            {
                IsEnabled = Convert.ToBoolean(dr["b2FAEnabled"]),
                AuthMode = Convert.ToString(dr["s2FAMode"]),
                AuthValue = Convert.ToString(dr["s2FAValue"])
            };
        }
    }
}

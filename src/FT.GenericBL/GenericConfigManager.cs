/*
 * Process-wide settings in public static fields with defaults. PopulateConfigParamsFromDB
 * overwrites them at startup, and WEBADMIN_CONN_STRING stays empty until it runs. It throws to its
 * caller on any failure.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        public static string WEBADMIN_CONN_STRING = string.Empty;
        public static string EXCEPTION_STACKTRACE_STATUS = "ON";
        public static string SMTP_SERVER_IPADDR = string.Empty;
        public static int SMTP_SERVER_PORT = 25;
        public static string SMTP_SSL_FLAG = "false";
        public static string SMTP_SERVER_USENAME = string.Empty;
        public static string SMTP_SERVER_PASSWORD = string.Empty;
        public static string SMTP_DELIVERY_IIS_STATUS = "N";
        public static string SMTP_RESETPASSMAIL_FROM = string.Empty;

        /// <summary>
        /// Reads the WebAdmin connection string from the DAT file, then the product's settings from WebAdmin's config table
        /// </summary>
        public static void PopulateConfigParamsFromDB(string strDatFilePath, string strProductId)
        {
            // Backslashes become the platform separator, so a Windows-style path also opens
            // elsewhere. Trim drops a trailing newline in the file.
            WEBADMIN_CONN_STRING = File.ReadAllText(strDatFilePath.Replace('\\', Path.DirectorySeparatorChar)).Trim();
            Database dbWebAdmin = DatabaseFactory.CreateDatabase(WEBADMIN_CONN_STRING, true);
            DataSet dsConfig = dbWebAdmin.ExecuteDataSet("stp_WAGetConfigParams", strProductId);
            foreach (DataRow drConfig in dsConfig.Tables[0].Rows)
            {
                // Each row names a field, matched case-sensitively. A name that matches no public
                // static field is skipped.
                FieldInfo oField = typeof(GenericConfigManager).GetField(Convert.ToString(drConfig["sParamName"]));
                if (oField != null)
                {
                    // Convert.ChangeType turns the text into the field's type, for example "587"
                    // into SMTP_SERVER_PORT's int. A value that can't convert throws and stops the
                    // loop, leaving earlier fields already set.
                    oField.SetValue(null, Convert.ChangeType(drConfig["sParamValue"], oField.FieldType));
                }
            }
        }
    }
}

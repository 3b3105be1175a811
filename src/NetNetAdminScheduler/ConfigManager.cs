/*
 * Settings read once from appSettings when the class is first used, so edits to App.config take
 * effect only after a restart. A missing key leaves its string null.
 */
using System;
using System.Configuration;

namespace NetNetAdminScheduler
{
    /// <summary>
    /// The scheduler's settings from App.config's appSettings
    /// </summary>
    public static class ConfigManager
    {
        public static string TENANTID = ConfigurationManager.AppSettings["TENANTID"];
        public static string NETNETADMIN_REST_API_LOGGING = ConfigurationManager.AppSettings["NETNETADMIN_REST_API_LOGGING"];
        public static string USER_DATA_IN_REDIS_FLAG = ConfigurationManager.AppSettings["USER_DATA_IN_REDIS_FLAG"];
        public static string REDIS_FAILED_REQUEST_AUTO_SYNC = ConfigurationManager.AppSettings["REDIS_FAILED_REQUEST_AUTO_SYNC"];
        /// <summary>
        /// RedisDataUpdate appends "uploadTypeData" with no separator, so this value must end with
        /// "/".
        /// </summary>
        public static string CACHE_SERVICE_URL = ConfigurationManager.AppSettings["CACHE_SERVICE_URL"];
        public static string NETNETADMIN_SCHEDULER_API_URL = ConfigurationManager.AppSettings["NETNETADMIN_SCHEDULER_API_URL"];
        /// <summary>
        /// A missing key gives 0, since Convert.ToInt32(null) is 0. Text that is not a number
        /// throws a TypeInitializationException the first time any field of the class is used.
        /// </summary>
        public static int NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL = Convert.ToInt32(ConfigurationManager.AppSettings["NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL"]);
        public static string REDIS_WADATA_SYNC_FLAG = ConfigurationManager.AppSettings["REDIS_WADATA_SYNC_FLAG"];
        public static string REDIS_WADATA_SYNC_SITEMPLATE = ConfigurationManager.AppSettings["REDIS_WADATA_SYNC_SITEMPLATE"];
        public static string USER_DATA_MIGRATION_TEMPLATE_NAME = ConfigurationManager.AppSettings["USER_DATA_MIGRATION_TEMPLATE_NAME"];
        public static string FINALYTICS_ENCOCTOKEN_FLAG = ConfigurationManager.AppSettings["FINALYTICS_ENCOCTOKEN_FLAG"];
    }
}

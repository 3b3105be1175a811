/*
 * Migrates one manager's users from ODIN into WebAdmin for a migration template, on a thread-pool
 * task that the caller awaits. The work is two MigrateODINUsers calls on the WebAdmin connection.
 * MigrateSelected first reads the manager's users of the template's categories.
 * MigrateSelectedUserList then moves them under flags taken from the template. Both calls are
 * tagged "MIGBOD" and carry the caller's transaction id. The optional truncation runs before
 * either call, and failures come back in the returned RestGenericResponse instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using FT.GenericBL;
using NetNetAdminScheduler;
using NetNetSL;

namespace FT.AdminBL
{
    public static class UserDataFetcher
    {
        /// <summary>
        /// Migrates one manager's users in the template's categories from ODIN into WebAdmin under the template's flags.
        /// ResponseObject: the transaction id of their UserMigration upload; ResponseStatus false when the manager's users could not be read or no user was migrated.
        /// </summary>
        public static async Task<RestGenericResponse> MigrateUserDataManagerWise(MigrationTemplate oMigrationTemplate, string strManagerIP, bool blnTruncateBulkData, string strTransactionId)
        {
            // Task.Run moves the synchronous database work off the caller's thread; exceptions
            // from the migration calls are caught inside the lambda and turned into a response.
            return await Task.Run(() =>
            {
                RestGenericResponse objResponse = new RestGenericResponse();
                try
                {
                    string strConnString = GenericConfigManager.WEBADMIN_CONN_STRING;
                    // The categories are built once and passed to both migration calls, so reading
                    // and migrating cover the same categories.
                    string strCategoryIds = oMigrationTemplate.CategoryIdToString();
                    if (blnTruncateBulkData)
                    {
                        MigrateODINUsers.TruncateBulkMigratedUserData(strConnString);
                    }
                    // If reading fails, the method returns at once with only the message added:
                    // ResponseObject stays unset and MigrateSelectedUserList is never called.
                    if (!MigrateODINUsers.MigrateSelected(strConnString, strManagerIP, 'Y', "MIGBOD", strCategoryIds, strTransactionId, 'Y').ResponseStatus)
                    {
                        objResponse.Messages.Add("Error Occured While Reading Users of Manager IP " + strManagerIP);
                        return objResponse;
                    }
                    // Each template flag becomes 'Y' or 'N'. The manager-shift password flag is
                    // 'Y' only when OverwriteManagerIP is also on, so OverwriteManagerIP false
                    // with ManagerShiftSendPassword true gives 'N'. The quoted slashes in the
                    // timestamp format keep '/' whatever date separator the current culture uses.
                    GenericResponse oGenericResponse = MigrateODINUsers.MigrateSelectedUserList(strConnString, "ALL", strManagerIP, strCategoryIds,
                                                                                              oMigrationTemplate.OverwriteManagerIP ? 'Y' : 'N',
                                                                                              oMigrationTemplate.OverwriteMemberId ? 'Y' : 'N',
                                                                                              oMigrationTemplate.GeneratePTN ? 'Y' : 'N',
                                                                                              oMigrationTemplate.SendPassword ? 'Y' : 'N',
                                                                                              oMigrationTemplate.OverwriteManagerIP && oMigrationTemplate.ManagerShiftSendPassword ? 'Y' : 'N',
                                                                                              "MIGBOD",
                                                                                              strTransactionId,
                                                                                              oMigrationTemplate.MigrateMapping ? 'Y' : 'N',
                                                                                              oMigrationTemplate.PAN ? 'Y' : 'N',
                                                                                              oMigrationTemplate.Mobile ? 'Y' : 'N',
                                                                                              oMigrationTemplate.Mail ? 'Y' : 'N',
                                                                                              oMigrationTemplate.GeneralSettingsTemplateId.ToString(),
                                                                                              oMigrationTemplate.GroupSnyc ? 'Y' : 'N',
                                                                                              DateTime.Now.ToString("MM'/'dd'/'yyyy HH:mm:ss"),
                                                                                              0,
                                                                                              'Y');
                    objResponse.ResponseStatus = oGenericResponse.ResponseStatus;
                    // The transaction id is set whether or not the migration succeeded.
                    objResponse.ResponseObject = strTransactionId;
                }
                catch (Exception ex)
                {
                    objResponse.ResponseStatus = false;
                    objResponse.Messages.Add("Error Occured While Migrating Manager IP " + strManagerIP);
                    ErrorLog.WriteLog("UserDataFetcher.cs", "MigrateUserDataManagerWise", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
                return objResponse;
            });
        }
    }
}

/*
 * Copies users from a manager's ODIN database into WebAdmin in two steps tied together by a
 * transaction id. MigrateSelected looks up the manager's ODIN connection, reads the users of the
 * given categories and inserts each one into a bulk table under the transaction id and update
 * action. MigrateSelectedUserList then has one WebAdmin procedure move that transaction's bulk
 * rows into the user tables. TruncateBulkMigratedUserData empties the bulk table, and the two
 * readers share GetTable. Every method except the truncate catches any exception, logs it and
 * returns ResponseStatus false instead of throwing.
 */
using System;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.AdminBL
{
    public static class MigrateODINUsers
    {
        /// <summary>
        /// Unlike the other methods, a failure here is not caught and reaches the caller.
        /// </summary>
        public static void TruncateBulkMigratedUserData(string strConnString)
        {
            DatabaseFactory.CreateDatabase(strConnString, true).ExecuteNonQuery("stp_WATruncateBulkMigratedUserData");
        }

        /// <summary>
        /// Reads one manager's users in the categories from the manager's ODIN database into WebAdmin's bulk table
        /// </summary>
        public static GenericResponse MigrateSelected(string strConnString, string strManagerIP, char cAppendManagerIP, string strUpdateAction,
                                                      string strCategoryIds, string strTransactionId, char cIsBODRequest)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                Database dbWebAdmin = DatabaseFactory.CreateDatabase(strConnString, true);
                // The ODIN connection string is read from the first row of the first table. An
                // unknown manager IP gives no row, so Rows[0] throws and the catch reports
                // failure.
                DataSet dsManager = dbWebAdmin.ExecuteDataSet("stp_WAGetManagerODINDSN", strManagerIP);
                Database dbODIN = DatabaseFactory.CreateDatabase(Convert.ToString(dsManager.Tables[0].Rows[0]["sOdinDSNString"]), true);
                // The manager IP and the category id string are passed to the ODIN procedure as
                // they are. For example, a category string of "1,4" as built by
                // MigrationTemplate.CategoryIdToString.
                DataTable dtUsers = dbODIN.ExecuteDataSet("stp_ODINGetUsers", strManagerIP, strCategoryIds).Tables[0];
                foreach (DataRow dr in dtUsers.Rows)
                {
                    // Each user is inserted by a separate call with no enclosing transaction, so
                    // if one insert fails, the rows already inserted stay in the bulk table. The
                    // response then reports failure and carries no count.
                    dbWebAdmin.ExecuteNonQuery("stp_WAInsertBulkMigratedUser", strTransactionId, strUpdateAction, dr["sUserId"], dr["sGroupId"], dr["sUserName"],
                                               dr["sManagerIP"], dr["nCategoryId"], dr["sMemberId"], dr["sPAN"], dr["sMobileNo"], dr["sEmail"], dr["sPassword"]);
                }
                // The count of users read, as a boxed int. A manager with no users in those
                // categories gives 0 and still ResponseStatus true.
                oGenericResponse.ResponseObject = dtUsers.Rows.Count;
                oGenericResponse.ResponseStatus = true;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                // The manager IP is appended to the method name so the log line shows which
                // manager failed.
                ErrorLog.WriteLog("MigrateODINUsers.cs", "MigrateSelected " + strManagerIP, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }

        /// <summary>
        /// Moves the transaction's bulk rows into WebAdmin's users under the template's flags that apply to a user row.
        /// ResponseDataset: table 0 the users that could not be migrated, table 1 nCount, the users migrated; one empty table when the bulk table had none.
        /// </summary>
        public static GenericResponse MigrateSelectedUserList(string strConnString, string strUserIds, string strManagerIPs, string strCategoryIds,
                                                              char cOverwriteManagerIP, char cOverwriteMemberId, char cGeneratePTN, char cSendPassword,
                                                              char cManagerShiftSendPassword, string strUpdateAction, string strTransactionId, char cMigrateMapping,
                                                              char cPAN, char cMobile, char cMail, string strGeneralSettingsTemplateId, char cGroupSync,
                                                              string strBy, int intScheduleId, char cIsBODRequest)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                Database dbWebAdmin = DatabaseFactory.CreateDatabase(strConnString, true);
                // The values go to the procedure in this order: transaction id, the two overwrite
                // flags, the PAN, mobile and mail flags, the settings template id and strBy. The
                // order must match the procedure's parameters.
                DataSet dsResult = dbWebAdmin.ExecuteDataSet("stp_WAMigrateSelectedUserList", strTransactionId, cOverwriteManagerIP, cOverwriteMemberId,
                                                             cPAN, cMobile, cMail, strGeneralSettingsTemplateId, strBy);
                oGenericResponse.ResponseDataset = dsResult;
                // Success needs a second table whose nCount is above 0. Tables {errors, nCount =
                // 3} give true, while nCount = 0 or a single empty table give false without an
                // exception. If table 1 has no row, Rows[0] throws: the status becomes false, but
                // ResponseDataset is already set.
                oGenericResponse.ResponseStatus = dsResult.Tables.Count > 1 && Convert.ToInt32(dsResult.Tables[1].Rows[0]["nCount"]) > 0;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                ErrorLog.WriteLog("MigrateODINUsers.cs", "MigrateSelectedUserList", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }

        /// <summary>
        /// One row per manager of the last migration (ResponseObject, a DataTable); its 8th column is the manager's ODIN connection
        /// </summary>
        public static GenericResponse GetManagerDetails(string strConnString, string strManagerIPs, string strCategoryIds)
        {
            return GetTable("GetManagerDetails", strConnString, "stp_WAGetManagerDetails", strManagerIPs, strCategoryIds);
        }

        /// <summary>
        /// The transaction's error rows (ResponseObject, a DataTable), of one user or all with an empty user id
        /// </summary>
        public static GenericResponse GetMigrationErrorLog(string strConnString, string strUserId, string strTransactionId)
        {
            return GetTable("GetMigrationErrorLog", strConnString, "stp_WAGetMigrationErrorLog", strUserId, strTransactionId);
        }

        /// <summary>
        /// strMethodName only names the caller in the log. The values are passed to the procedure
        /// in the order given.
        /// </summary>
        private static GenericResponse GetTable(string strMethodName, string strConnString, string strProcedure, params object[] arrValues)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                // Only the first result set is kept as ResponseObject; any later tables are
                // dropped.
                oGenericResponse.ResponseObject = DatabaseFactory.CreateDatabase(strConnString, true).ExecuteDataSet(strProcedure, arrValues).Tables[0];
                oGenericResponse.ResponseStatus = true;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                ErrorLog.WriteLog("MigrateODINUsers.cs", strMethodName, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }
    }
}

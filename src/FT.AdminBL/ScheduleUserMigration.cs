using System;
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.AdminBL
{
    public static class ScheduleUserMigration
    {
        /// <summary>
        /// The user migration schedules (all with 0), only the active ones with blnActiveOnly.
        /// ResponseCode 2 when no manager in WebAdmin has the ODIN connection the migration reads users through.
        /// </summary>
        public static GenericResponse GetSchedule(int intScheduleId, bool blnActiveOnly)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                Database dbWebAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                DataSet dsSchedule = dbWebAdmin.ExecuteDataSet("stp_WAGetUserMigrationSchedule", intScheduleId, blnActiveOnly);
                oGenericResponse.ResponseDataset = dsSchedule;
                oGenericResponse.ResponseCode = Convert.ToInt32(dsSchedule.Tables[1].Rows[0]["nCount"]) == 0 ? 2 : 0;
                oGenericResponse.ResponseStatus = true;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                ErrorLog.WriteLog("ScheduleUserMigration.cs", "GetSchedule", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }
    }
}

/*
 * Loads a user migration template from WebAdmin through one procedure, by id or by name. The two
 * public methods differ only in which key they fill, leaving the other as 0 or empty. On failure
 * the error is logged and no dataset is returned.
 */
using System;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.AdminBL
{
    public static class UserMigrationTemplate
    {
        public static GenericResponse GetMigrationTemplate(int intTemplateId)
        {
            // An empty name leaves the lookup to the id.
            return GetTemplate(intTemplateId, string.Empty);
        }

        public static GenericResponse GetUserDataMigrationTemplateDetails(string strTemplateName)
        {
            // Id 0 leaves the lookup to the name.
            return GetTemplate(0, strTemplateName);
        }

        /// <summary>
        /// The template found by id or name: table 0 its flags, table 1 its manager IPs, table 2 its categories
        /// </summary>
        private static GenericResponse GetTemplate(int intTemplateId, string strTemplateName)
        {
            GenericResponse oGenericResponse = new GenericResponse();
            try
            {
                Database dbWebAdmin = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                // The DataSet is returned unchanged; MigrationTemplate's constructor reads its
                // three tables.
                oGenericResponse.ResponseDataset = dbWebAdmin.ExecuteDataSet("stp_WAGetMigrationTemplate", intTemplateId, strTemplateName);
                oGenericResponse.ResponseStatus = true;
            }
            catch (Exception ex)
            {
                oGenericResponse.ResponseStatus = false;
                ErrorLog.WriteLog("UserMigrationTemplate.cs", "GetTemplate", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
            return oGenericResponse;
        }
    }
}

/*
 * Turns the template DataSet into typed settings. The flags come from the first row of table 0,
 * the manager IPs from table 1 and the category ids from table 2. The setters are internal, so
 * only this assembly changes them. The second constructor limits the template to one manager, and
 * the two ToString helpers join the lists for procedures that take comma-separated values.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace NetNetAdminScheduler
{
    /// <summary>
    /// A user migration template: table 0 its flags, table 1 its manager IPs, table 2 its categories
    /// </summary>
    public class MigrationTemplate
    {
        /// <summary>
        /// The lists are created before the constructor body runs, so the loops below add to empty
        /// lists.
        /// </summary>
        public List<string> ManagerIPList { get; internal set; } = new List<string>();
        public List<int> CategoryIdList { get; internal set; } = new List<int>();
        public bool OverwriteManagerIP { get; internal set; }
        public bool OverwriteMemberId { get; internal set; }
        public bool GeneratePTN { get; internal set; }
        public bool SendPassword { get; internal set; }
        public bool ManagerShiftSendPassword { get; internal set; }
        public bool MigrateMapping { get; internal set; }
        public bool PAN { get; internal set; }
        public bool Mobile { get; internal set; }
        public bool Mail { get; internal set; }
        public int GeneralSettingsTemplateId { get; internal set; }
        public bool GroupSnyc { get; internal set; }
        public string EmailLogTo { get; internal set; }

        public MigrationTemplate(DataSet dsTemplate)
        {
            // A template with no row in table 0 throws IndexOutOfRangeException. A DBNull in any
            // flag or in the settings template id throws InvalidCastException.
            DataRow drTemplate = dsTemplate.Tables[0].Rows[0];
            OverwriteManagerIP = Convert.ToBoolean(drTemplate["bOverwriteManagerIP"]);
            OverwriteMemberId = Convert.ToBoolean(drTemplate["bOverwriteMemberId"]);
            GeneratePTN = Convert.ToBoolean(drTemplate["bGeneratePTN"]);
            SendPassword = Convert.ToBoolean(drTemplate["bSendPassword"]);
            ManagerShiftSendPassword = Convert.ToBoolean(drTemplate["bManagerShiftSendPassword"]);
            MigrateMapping = Convert.ToBoolean(drTemplate["bMigrateMapping"]);
            PAN = Convert.ToBoolean(drTemplate["bPAN"]);
            Mobile = Convert.ToBoolean(drTemplate["bMobile"]);
            Mail = Convert.ToBoolean(drTemplate["bMail"]);
            GeneralSettingsTemplateId = Convert.ToInt32(drTemplate["nGeneralSettingsTemplateId"]);
            // The property spelled GroupSnyc is filled from the column bGroupSync.
            GroupSnyc = Convert.ToBoolean(drTemplate["bGroupSync"]);
            // DBNull gives an empty string here rather than null.
            EmailLogTo = Convert.ToString(drTemplate["sEmailLogTo"]);
            // IPs and category ids are kept in the order the rows come.
            foreach (DataRow dr in dsTemplate.Tables[1].Rows)
            {
                ManagerIPList.Add(Convert.ToString(dr["sManagerIP"]));
            }
            foreach (DataRow dr in dsTemplate.Tables[2].Rows)
            {
                CategoryIdList.Add(Convert.ToInt32(dr["nCategoryId"]));
            }
        }

        /// <summary>
        /// The template for one manager
        /// </summary>
        public MigrationTemplate(DataSet dsTemplate, string strManagerIP) : this(dsTemplate)
        {
            // The base constructor has already filled the list from table 1; this replaces it.
            // Only the given IP is kept, even one that is not in the template.
            ManagerIPList = new List<string> { strManagerIP };
        }

        public string ManagerIPToString()
        {
            // Joined with commas and no spaces; an empty list gives "".
            return string.Join(",", ManagerIPList);
        }

        public string CategoryIdToString()
        {
            // For example, category ids [1, 4, 7] give "1,4,7".
            return string.Join(",", CategoryIdList);
        }
    }
}

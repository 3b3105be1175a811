/*
 * Holds one schedule read from data: its id and name, a daily or multiple mode, start and end
 * times of day, a poll interval and the migration template it uses. The two constructors read the
 * same columns, one from the first row of a table and one from a given row.
 */
using System;
using System.Data;

namespace NetNetAdminScheduler
{
    public class Schedule
    {
        public enum MODE
        {
            DAILY = 1,
            MULTIPLE = 2
        }

        /// <summary>
        /// Column names that both constructors read; a missing column, or a DBNull in a numeric or
        /// time column, makes construction throw.
        /// </summary>
        private const string C_S_ScheduleIdCol = "nScheduleId";
        private const string C_S_ScheduleNameCol = "sScheduleName";
        private const string C_S_ModeCol = "nModeId";
        private const string C_S_PollIntervalTimeCol = "sPollIntervalTime";
        private const string C_S_StartTimeCol = "sStartTime";
        private const string C_S_EndTimeCol = "sEndTime";
        private const string C_S_MigrationTemplateIdCol = "nTemplateId";
        private const string C_S_MigrationTemplateNameCol = "sTemplateName";

        /// <summary>
        /// Setters are internal, so only this assembly can change these values after construction.
        /// </summary>
        public int ScheduleId { get; internal set; }
        public string ScheduleName { get; internal set; }
        public TimeSpan StartTime { get; internal set; }
        public TimeSpan EndTime { get; internal set; }
        public TimeSpan PollInterval { get; internal set; }
        public MODE Mode { get; internal set; }
        public int MigrationTemplateId { get; internal set; }
        public string MigrationTemplateName { get; internal set; }
        /// <summary>
        /// Not filled by either constructor; it stays null until other code assigns it.
        /// </summary>
        public MigrationTemplate MigrationTemplateDetails { get; set; }
        /// <summary>
        /// Reads only Rows[0], so it throws if the table is empty and ignores any extra rows.
        /// </summary>
        public Schedule(DataTable dtDetails)
        {
            ScheduleId = Convert.ToInt32(dtDetails.Rows[0][Schedule.C_S_ScheduleIdCol]);
            ScheduleName = Convert.ToString(dtDetails.Rows[0][Schedule.C_S_ScheduleNameCol]);
            // Only the time of day is kept; e.g. "09:30:00" parses to today at 09:30, and
            // StartTime becomes 09:30.
            DateTime dt = Convert.ToDateTime(dtDetails.Rows[0][Schedule.C_S_StartTimeCol]);
            StartTime = dt.TimeOfDay;
            dt = Convert.ToDateTime(dtDetails.Rows[0][Schedule.C_S_EndTimeCol]);
            EndTime = dt.TimeOfDay;
            // The interval is stored as a time as well, so "00:15:00" gives a 15-minute
            // PollInterval.
            dt = Convert.ToDateTime(dtDetails.Rows[0][Schedule.C_S_PollIntervalTimeCol]);
            PollInterval = dt.TimeOfDay;
            // The cast does not check the value, so an id other than 1 or 2 gives an undefined
            // MODE.
            Mode = (Schedule.MODE)Convert.ToInt32(dtDetails.Rows[0][Schedule.C_S_ModeCol]);
            MigrationTemplateId = Convert.ToInt32(dtDetails.Rows[0][Schedule.C_S_MigrationTemplateIdCol]);
            MigrationTemplateName = Convert.ToString(dtDetails.Rows[0][Schedule.C_S_MigrationTemplateNameCol]);
        }
        /// <summary>
        /// Same mapping as the table constructor, for callers that already hold the row.
        /// </summary>
        public Schedule(DataRow drDetails)
        {
            ScheduleId = Convert.ToInt32(drDetails[Schedule.C_S_ScheduleIdCol]);
            ScheduleName = Convert.ToString(drDetails[Schedule.C_S_ScheduleNameCol]);
            DateTime dt = Convert.ToDateTime(drDetails[Schedule.C_S_StartTimeCol]);
            StartTime = dt.TimeOfDay;
            dt = Convert.ToDateTime(drDetails[Schedule.C_S_EndTimeCol]);
            EndTime = dt.TimeOfDay;
            dt = Convert.ToDateTime(drDetails[Schedule.C_S_PollIntervalTimeCol]);
            PollInterval = dt.TimeOfDay;
            Mode = (Schedule.MODE)Convert.ToInt32(drDetails[Schedule.C_S_ModeCol]);
            MigrationTemplateId = Convert.ToInt32(drDetails[Schedule.C_S_MigrationTemplateIdCol]);
            MigrationTemplateName = Convert.ToString(drDetails[Schedule.C_S_MigrationTemplateNameCol]);
        }
    }
}

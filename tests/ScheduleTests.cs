/*
 * Drives the running program through its Start and Stop buttons and checks what a user migration
 * produces, plus one direct check of CSV field quoting. The first test seeds managers, ODIN users
 * and one template, clicks through the UI with Click, and waits for status-list lines through the
 * shared Scheduler fixture. It then reads the resulting users back with SQL and decodes the CSV
 * attachment of the mail that the SMTP server stored. The steps depend on order: each Stop comes
 * before the next Start, and later schedules are added to rows left by earlier steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FT.GenericBL;
using Xunit;

/// <summary>
/// Joining the "Scheduler" collection gives this class the one shared running program, and its
/// tests do not run in parallel with the other classes that share it.
/// </summary>
[Collection("Scheduler")]
public class ScheduleTests
{
    private readonly Scheduler scheduler;

    public ScheduleTests(Scheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    /// <summary>
    /// PerformClick has to run on the UI thread, so it goes through OnScreen, whose Func needs a
    /// return value; the true is only there to satisfy that.
    /// </summary>
    private void Click(string button) => scheduler.OnScreen(() => { scheduler.Control<Button>(button).PerformClick(); return true; });

    [Fact]
    public void Start_runs_the_active_schedules_and_mails_the_report_and_Stop_ends_them()
    {
        // The template covers managers SCHA and SCHB and categories 5 and 6, so S3 (category 7) is
        // left out. S4 matches, but tbl_WAUser already holds S4 under OTHER, which should give an
        // error row instead of a move.
        Scheduler.Sql($@"INSERT INTO tbl_WAManager VALUES ('SCHA', 'Manager A', '{Scheduler.OdinConnString}'), ('SCHB', 'Manager B', '{Scheduler.OdinConnString}');
                         INSERT INTO ODIN.tbl_ODINUser (sUserId, sManagerIP, nCategoryId, sPAN) VALUES
                           ('S1', 'SCHA', 5, 'PAN1'), ('S2', 'SCHB', 6, 'PAN2'), ('S3', 'SCHA', 7, 'PAN3'), ('S4', 'SCHA', 5, 'PAN4');
                         INSERT INTO tbl_WAUser (sUserId, sManagerIP) VALUES ('S4', 'OTHER');
                         INSERT INTO tbl_WAMigrationTemplate (sTemplateName, bPAN, sEmailLogTo) VALUES ('Users', 0, 'backoffice@localhost');
                         INSERT INTO tbl_WAMigrationTemplateManager SELECT nTemplateId, m FROM tbl_WAMigrationTemplate, (SELECT 'SCHA' m UNION SELECT 'SCHB') x WHERE sTemplateName = 'Users';
                         INSERT INTO tbl_WAMigrationTemplateCategory SELECT nTemplateId, c FROM tbl_WAMigrationTemplate, (SELECT 5 c UNION SELECT 6) x WHERE sTemplateName = 'Users';
");
        Click("btnStart");
        // No schedule rows exist yet, so Start only reports that none is active, and Stop ends
        // that run before any schedules are inserted.
        scheduler.WaitFor("No active user migration schedule found");
        Click("btnStop");

        Scheduler.Sql(@"INSERT INTO tbl_WAUserMigrationSchedule (sScheduleName, nModeId, sStartTime, sEndTime, sPollIntervalTime, nTemplateId)
                           SELECT 'Hourly', 2, '00:00', '23:59', '01:00', nTemplateId FROM tbl_WAMigrationTemplate WHERE sTemplateName = 'Users'
                           UNION ALL SELECT 'Nightly', 1, '00:00', '00:00', '00:00', nTemplateId FROM tbl_WAMigrationTemplate WHERE sTemplateName = 'Users';");
        Click("btnStart");
        scheduler.WaitFor("Retrieving active user migration schedule from database");
        scheduler.WaitFor("Hourly is active schedule with mode is Multiple, Start Time 00:00, End Time 23:59, Interval is 01:00");
        scheduler.WaitFor("Nightly is active schedule with mode is Daily, Start Time 00:00");
        scheduler.WaitFor("Retrieved Hourly: migration templates from database");
        scheduler.WaitFor("Migration process started for Hourly");
        scheduler.WaitFor("Migration done successfully.\n Generating reports");
        scheduler.WaitFor("Reports generated successfully for Hourly", 60);
        // bPAN is 0, so no PAN is copied and each entry ends in an empty third field. S4 keeps its
        // OTHER manager, and S3 never arrives.
        Assert.Equal("S1:SCHA:,S2:SCHB:,S4:OTHER:", Convert.ToString(Scheduler.Scalar(
            "SELECT GROUP_CONCAT(CONCAT_WS(':', sUserId, sManagerIP, IFNULL(sPAN, '')) ORDER BY sUserId) FROM tbl_WAUser WHERE sUserId LIKE 'S_'")));

        // The aiosmtpd Mailbox handler writes each message as a file under the maildir's new
        // folder; this waits up to 10 seconds for the first one.
        string mail = File.ReadAllText(Scheduler.Until(() => Directory.GetFiles(Path.Combine(scheduler.MailDir, "new")).FirstOrDefault(), 10, "the mail"));
        Assert.Contains("To: backoffice@localhost", mail);
        Assert.Contains("User Migration Report For Scheduler Hourly", mail);
        Assert.Contains("Users Read From ODIN", mail);
        Assert.DoesNotContain("ODIN Connection", mail);
        // This skips to the attachment part, then past its MIME headers to the first blank line,
        // takes the base64 body up to the next boundary marker, joins its wrapped lines and
        // decodes it as UTF-8.
        string attachment = mail.Substring(mail.IndexOf("attachment;"));
        attachment = attachment.Substring(attachment.IndexOf("\n\n") + 2);
        string csv = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(attachment.Substring(0, attachment.IndexOf("--")).Replace("\n", "")));
        Assert.StartsWith("User Id,Group Id,Manager IP,Error,Time\nS4,,SCHA,User exists under Manager IP OTHER,", csv);

        Click("btnStop");
        // After Stop, the Start button must be usable again.
        Assert.True(scheduler.OnScreen(() => scheduler.Control<Button>("btnStart").Enabled));

        // a schedule asleep when Stop is clicked does not run after the next Start: a daily run due in 5 to 65 seconds, started, stopped and started again, runs once
        DateTime at = DateTime.Now.AddSeconds(65);
        // This drops the seconds and ticks, so the run lands 5 to 65 seconds ahead. For example,
        // at 10:00:30 the value 10:01:35 becomes 10:01:00, which is 30 seconds away.
        at = at.AddTicks(-(at.Ticks % TimeSpan.TicksPerMinute));
        Scheduler.Sql($@"UPDATE tbl_WAUserMigrationSchedule SET bActive = 0;
                         INSERT INTO tbl_WAUserMigrationSchedule (sScheduleName, nModeId, sStartTime, sEndTime, sPollIntervalTime, nTemplateId)
                           SELECT 'Once', 1, '{at:HH:mm}', '00:00', '00:00', nTemplateId FROM tbl_WAMigrationTemplate WHERE sTemplateName = 'Users';");
        Click("btnStart");
        scheduler.WaitFor("Retrieved Once: migration templates from database");
        Click("btnStop");
        Click("btnStart");
        scheduler.WaitFor("Migration process started for Once", 90);
        // The wait gives a second, unwanted run of Once time to show up before the count is
        // checked.
        System.Threading.Thread.Sleep(3000);
        Assert.Single(scheduler.Lines().FindAll(l => l.Contains("Migration process started for Once")));
        Click("btnStop");
    }

    [Fact]
    public void A_csv_field_is_quoted_when_it_holds_a_separator_or_a_quote()
    {
        Assert.Equal("plain", GenericMethods.GetWriteableValue("plain"));
        Assert.Equal("\"a,b\"", GenericMethods.GetWriteableValue("a,b"));
        // An inner quote is doubled and the whole field is wrapped in quotes; DBNull becomes an
        // empty field.
        Assert.Equal("\"say \"\"hi\"\"\"", GenericMethods.GetWriteableValue("say \"hi\""));
        Assert.Equal("", GenericMethods.GetWriteableValue(DBNull.Value));
    }
}

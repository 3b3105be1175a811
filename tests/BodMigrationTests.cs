/*
 * Drives the BOD migration end to end through the scheduler's SyncManagerDataBOD endpoint. The
 * test seeds managers and ODIN users and waits on the status lines the scheduler writes. It then
 * checks the WebAdmin user table, the migration control row, the UserMigration upload status and
 * the cache contents.
 */
using System;
using System.Linq;
using NetNetAdminScheduler;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Tests in the Scheduler collection run one at a time and share the Scheduler fixture injected
/// through the constructor.
/// </summary>
[Collection("Scheduler")]
public class BodMigrationTests
{
    private readonly Scheduler scheduler;

    public BodMigrationTests(Scheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    private static JObject Sync(string managerIP, string transactionId) => Scheduler.Post("SyncManagerDataBOD", new { ManagerIP = managerIP, TransactionId = transactionId });

    /// <summary>
    /// Gives a sorted comma list of the user ids under the given managers; FIND_IN_SET matches each
    /// row's manager against the list, so "BODA,BODB" covers both.
    /// </summary>
    private static string Users(string managerIPs) => Convert.ToString(Scheduler.Scalar(
        $"SELECT GROUP_CONCAT(sUserId ORDER BY sUserId) FROM tbl_WAUser WHERE FIND_IN_SET(sManagerIP, '{managerIPs}')"));

    [Fact]
    public void Bod_migrates_one_managers_users_of_the_template_and_uploads_them()
    {
        Scheduler.Sql($@"INSERT INTO tbl_WAManager VALUES ('BODA', 'Manager A', '{Scheduler.OdinConnString}'), ('BODB', 'Manager B', '{Scheduler.OdinConnString}'),
                                                          ('BODC', 'Manager C', '{Scheduler.OdinConnString}');
                         INSERT INTO ODIN.tbl_ODINUser (sUserId, sManagerIP, nCategoryId, sMobileNo) VALUES
                           ('A1', 'BODA', 1, '900'), ('A2', 'BODA', 2, '901'), ('A3', 'BODA', 3, '902'), ('B1', 'BODB', 1, '903');");

        // The endpoint answers "success" at once, but the run itself fails while the BOD template
        // does not yet exist.
        Assert.Equal("success", (string)Sync("BODA", "T1")["ResponseObject"]);
        scheduler.WaitFor("BOD Process for Manager IP: BODA Failed");

        Scheduler.Sql(@"INSERT INTO tbl_WAMigrationTemplate (sTemplateName) VALUES ('BOD');
                        INSERT INTO tbl_WAMigrationTemplateManager SELECT nTemplateId, m FROM tbl_WAMigrationTemplate, (SELECT 'BODA' m UNION SELECT 'BODB') x WHERE sTemplateName = 'BOD';
                        INSERT INTO tbl_WAMigrationTemplateCategory SELECT nTemplateId, c FROM tbl_WAMigrationTemplate, (SELECT 1 c UNION SELECT 2) x WHERE sTemplateName = 'BOD';");
        Sync("BODA", "T2");
        scheduler.WaitFor("BOD Process for Manager IP: BODA Started..");
        scheduler.WaitFor("BOD Process for Manager IP: BODA Completed");
        // Only A1 and A2 qualify: A3 is in category 3, outside the template, and B1 belongs to
        // BODB, which was not synced.
        Assert.Equal("A1,A2", Users("BODA,BODB"));
        // Control status 3 goes with the Completed line awaited just above.
        Assert.Equal(3, Convert.ToInt32(Scheduler.Scalar("SELECT nStatus FROM tbl_WAMigrationControl WHERE sTransactionId = 'T2' AND sManagerIP = 'BODA'")));
        Scheduler.Until(() => Convert.ToString(Scheduler.Scalar("SELECT nStatus FROM tbl_WARedisUploadStatus WHERE sUploadType = 'UserMigration' AND sTransactionId = 'T2'")) == "3", 30, "the upload");
        JArray uploaded = (JArray)Scheduler.Cache(FT.UserBL.Redis.CommonMethod.GetHashKey("UserMigration"), "UserMigration")[0];
        Assert.Equal(new[] { "A1", "A2" }, uploaded.Select(u => (string)u["UserId"]));

        // a manager whose users can't be read (no ODIN connection) migrates none, though its transaction holds migrated users
        Sync("BODX", "T2");
        scheduler.WaitFor("BOD Process for Manager IP: BODX Completed with No Records");

        // BODC has a manager row but no ODIN users and is not in the template.
        Sync("BODC", "T3");
        scheduler.WaitFor("BOD Process for Manager IP: BODC Completed with No Records");

        // a control left pending in WebAdmin is picked up by the timer
        Scheduler.Sql("INSERT INTO tbl_WAMigrationControl (sTransactionId, sManagerIP, nStatus) VALUES ('T4', 'BODB', 1)");
        scheduler.WaitFor("BOD Process for Manager IP: BODB Completed");
        // B1 joins once the timer has run BODB's pending control.
        Assert.Equal("A1,A2,B1", Users("BODA,BODB"));
    }
}

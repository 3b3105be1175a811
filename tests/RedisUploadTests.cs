/*
 * Exercises the typed uploads from WebAdmin to the cache. It covers batching, the JSON each upload
 * type produces, and failure when the cache is down or answers with a failure. It also covers
 * retry by the timer, one-at-a-time posting and the upload queued by the ODIN password sync. Tests
 * read progress from tbl_WARedisUploadStatus as status:processedCount and put a local HttpListener
 * in place of the cache service when they need to control its answers.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using NetNetAdminScheduler;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Scheduler")]
public class RedisUploadTests
{
    private readonly Scheduler scheduler;

    public RedisUploadTests(Scheduler scheduler)
    {
        this.scheduler = scheduler;
        // The constructor runs before every test, so INSERT IGNORE skips RU rows already present.
        // Row RU<n> gets product n % 3, template SI1 when n is even, 2FA enabled when n is odd,
        // and transaction TX_RU only for RU1 to RU5.
        Scheduler.Sql(@"INSERT IGNORE INTO tbl_WAUser (sUserId, sGroupId, sManagerIP, nCategoryId, sMobileNo, sEmail, nProductAllowed, sTemplateId,
                                                       b2FAEnabled, s2FAMode, s2FAValue, sPassword, sMigrationTransactionId)
                        SELECT CONCAT('RU', seq), 'G1', 'RM', 1, CAST(CONCAT('98', seq) AS BINARY), CAST(CONCAT('ru', seq, '@x.in') AS BINARY), seq % 3,
                               IF(seq % 2 = 0, 'SI1', NULL), seq % 2, 'OTP', CONCAT('Q', seq), 'pw', IF(seq <= 5, 'TX_RU', NULL)
                          FROM seq_1_to_250");
    }

    private static string Status(string type, string transactionId)
    {
        // Gives, for example, "3:1234" for status 3 with nProcessedCount 1234, and an empty string
        // when no row matches.
        return Convert.ToString(Scheduler.Scalar($"SELECT CONCAT(nStatus, ':', nProcessedCount) FROM tbl_WARedisUploadStatus WHERE sUploadType = '{type}' AND sTransactionId = '{transactionId}'"));
    }

    /// <summary>Runs the check with the cache service replaced by a listener that answers each post, on a thread of its own, with what answer gives</summary>
    private void WithCache(Func<string> answer, Action check)
    {
        // Stops the fixture's cache before the listener registers the same URL prefix.
        scheduler.StopCache();
        var listener = new HttpListener();
        listener.Prefixes.Add(ConfigManager.CACHE_SERVICE_URL);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    // Each request is answered on a pool thread, so a slow answer does not hold up
                    // the next GetContext, and overlapping posts are answered at the same time.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            byte[] body = Encoding.UTF8.GetBytes(answer());
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                        catch (Exception) { }
                    });
                }
                catch (Exception) { }
            }
        }) { IsBackground = true }.Start();
        try
        {
            check();
        }
        finally
        {
            // Closing the listener makes GetContext throw and IsListening false, which ends the
            // loop; the cache is restarted even if check fails.
            listener.Close();
            scheduler.StartCache();
        }
    }

    [Fact]
    public void Uploaded_users_reach_the_cache_in_batches_of_100()
    {
        int users = Convert.ToInt32(Scheduler.Scalar("SELECT COUNT(*) FROM tbl_WAUser"));
        JObject answer = Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T9", UploadType = "User" });

        Assert.True((bool)answer["ResponseStatus"]);
        Assert.Equal("success", (string)answer["ResponseObject"]);
        scheduler.WaitFor("Redis Data Processing for Upload Type: User Completed");
        JArray posts = Scheduler.Cache(FT.UserBL.Redis.CommonMethod.GetHashKey("User"), "User");
        // Up to 100 users go in each post: (users + 99) / 100 rounds up, so 250 users give 349 /
        // 100 = 3 posts.
        Assert.Equal((users + 99) / 100, posts.Count);
        Assert.Equal(users, posts.Sum(p => p.Count()));
        // A completed upload records the last user's nId as its processed count.
        Assert.Equal("3:" + Scheduler.Scalar("SELECT MAX(nId) FROM tbl_WAUser"), Status("User", "T9"));
    }

    [Fact]
    public void Each_upload_type_turns_its_rows_into_its_json()
    {
        Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
        Func<RedisUploadType, JObject> first = type =>
        {
            DataTable rows = db.ExecuteDataSet("stp_WAGetRedisUploadTypeDetails", type.ToString(), "TX_RU", 0).Tables[0];
            JArray json = JArray.Parse(RedisDataUploader.dictRedisUploads[type](rows));
            Assert.Equal(rows.Rows.Count, json.Count);
            // Among TX_RU's users RU1 to RU5, only RU2 starts with "RU2", so each type is checked
            // on the row for seq 2.
            return (JObject)json.First(j => ((string)j["UserId"]).StartsWith("RU2"));
        };

        Assert.Equal(5, db.ExecuteDataSet("stp_WAGetRedisUploadTypeDetails", "UserMigration", "TX_RU", 0).Tables[0].Rows.Count);
        Assert.Equal("RM", (string)first(RedisUploadType.UserMigration)["ManagerIP"]);
        // For seq 2 the mobile is "982" as Base64 of its ASCII bytes, the product is 2 % 3 = 2,
        // the template is SI1 because 2 is even, and the 2FA value is Q2.
        JObject contact = first(RedisUploadType.Contact);
        Assert.Equal(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("982")), (string)contact["MobileNo"]);
        Assert.Equal(2, (int)first(RedisUploadType.ProductAllowed)["ProductAllowed"]);
        Assert.Equal("SI1", (string)first(RedisUploadType.UserTemplateMapping)["TemplateId"]);
        Assert.Equal("Q2", (string)first(RedisUploadType.SecondLevelAuth)["SecLevAuth"]["AuthValue"]);
    }

    [Fact]
    public void An_upload_the_cache_did_not_take_fails_and_the_timer_uploads_it_again()
    {
        // T11 failed before, after its rows up to the first were uploaded
        int uploadedTill = Convert.ToInt32(Scheduler.Scalar("SELECT MIN(nId) FROM tbl_WAUser"));
        // T11 is left at status 1 with its processed count at the lowest user id, dated far back
        // so that a retry shows as a newer dtUpdated.
        Scheduler.Sql($"INSERT INTO tbl_WARedisUploadStatus VALUES ('Contact', 'T11', 1, {uploadedTill}, '2000-01-01')");
        scheduler.StopCache();
        try
        {
            Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T10", UploadType = "Contact" });
            scheduler.WaitFor("Redis Data Processing for Upload Type: Contact Failed");
            Assert.StartsWith("1:", Status("Contact", "T10"));
            Scheduler.Until(() => Convert.ToInt32(Scheduler.Scalar("SELECT YEAR(dtUpdated) FROM tbl_WARedisUploadStatus WHERE sTransactionId = 'T11'")) > 2000, 30, "the timer to retry T11");
            // The retry made while the cache is down leaves T11's processed count where it was.
            Assert.Equal("1:" + uploadedTill, Status("Contact", "T11"));
        }
        finally
        {
            scheduler.StartCache();
        }
        Scheduler.Until(() => Status("Contact", "T10").StartsWith("3:"), 30, "the timer to upload it");
        Assert.NotEmpty(Scheduler.Cache(FT.UserBL.Redis.CommonMethod.GetHashKey("Contact"), "Contact"));
    }

    [Fact]
    public void An_upload_the_cache_answers_with_a_failure_fails_and_is_left_to_the_timer()
    {
        WithCache(() => "{\"isSuccess\":false,\"code\":\"e-105\",\"message\":\"Redis busy\"}", () =>
        {
            Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T15", UploadType = "UserTemplateMapping" });
            scheduler.WaitFor("Redis Data Processing for Upload Type: UserTemplateMapping Failed");
            // An HTTP 200 answer with isSuccess false still fails the upload, and no rows are
            // counted.
            Assert.Equal("1:0", Status("UserTemplateMapping", "T15"));
        });
    }

    [Fact]
    public void Uploads_queued_together_post_to_the_cache_one_at_a_time()
    {
        // inFlight counts answers in progress and most keeps its peak; each answer sleeps 300 ms,
        // so overlapping posts would push most above 1.
        int inFlight = 0, most = 0;
        WithCache(() =>
        {
            int now = Interlocked.Increment(ref inFlight);
            lock (this) most = Math.Max(most, now);
            Thread.Sleep(300);
            Interlocked.Decrement(ref inFlight);
            return "{\"isSuccess\":true,\"code\":\"s-101\",\"message\":\"saved\"}";
        }, () =>
        {
            Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T13", UploadType = "ProductAllowed" });
            Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T13", UploadType = "SecondLevelAuth" });
            Scheduler.Until(() => Status("ProductAllowed", "T13").StartsWith("3:") && Status("SecondLevelAuth", "T13").StartsWith("3:"), 30, "both uploads");
        });
        // A peak of 1 shows that the two queued uploads posted one after the other.
        Assert.Equal(1, most);
    }

    [Fact]
    public void The_odin_password_sync_queues_the_upload_of_a_templates_changed_users()
    {
        // Template SI9 is tied to the ODIN connection and manager RM, and RU1 is moved to it with
        // a fresh modification time.
        Scheduler.Sql($@"INSERT INTO tbl_WASITemplate VALUES ('SI9', 'Sync', '{Scheduler.OdinConnString}', 'RM', 9999999999);
                         UPDATE tbl_WAUser SET sTemplateId = 'SI9', dtLastModified = NOW() WHERE sUserId = 'RU1';");
        ConfigManager.REDIS_WADATA_SYNC_FLAG = "ON";
        try
        {
            RedisDataUploader.UploadInitialRecords(1);
            // The sync queues a User upload under the transaction id SYNC_ followed by the
            // template id.
            Scheduler.Until(() => Status("User", "SYNC_SI9").StartsWith("3:"), 30, "the upload of the synced users");
            RedisDataUploader.UploadInitialRecords(1);
            Assert.StartsWith("3:", Status("User", "SYNC_SI9"));
        }
        finally
        {
            // The static flag is set back to OFF even when the test fails.
            ConfigManager.REDIS_WADATA_SYNC_FLAG = "OFF";
        }
    }
}

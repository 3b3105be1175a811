/*
 * Follows the start-up cache sync through failure, replay and a later rerun. It uses the
 * scheduler's RedisStatus endpoint, the WebAdmin tables and the cache contents.
 */
using System;
using System.Linq;
using NetNetAdminScheduler;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Scheduler")]
public class RedisSyncTests
{
    private readonly Scheduler scheduler;

    public RedisSyncTests(Scheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    private static int Count(string sql) => Convert.ToInt32(Scheduler.Scalar(sql));

    [Fact]
    public void Sync_failed_at_start_is_replayed_when_redis_connects_and_synced_at_the_next_start()
    {
        // the fixture started MainScreen with the cache stand-in down
        scheduler.WaitFor("Redis sync for SI Templates has failed.");
        // There is one stored request per synced type: SI templates, column preferences and column
        // details.
        Assert.Equal(3, Count("SELECT COUNT(*) FROM tbl_WARedisFailedRequest"));
        Assert.Equal(3, Count("SELECT COUNT(*) FROM tbl_WARedisDataSyncStatus WHERE nStatus = 0"));

        // A status for another tenant is refused, and two seconds later nothing has been replayed.
        Assert.False((bool)Scheduler.Post("RedisStatus", new { tenantId = "OTHER", status = "connected" })["ResponseStatus"]);
        System.Threading.Thread.Sleep(2000);
        Assert.Equal(3, Count("SELECT COUNT(*) FROM tbl_WARedisFailedRequest"));

        Assert.True((bool)Scheduler.Post("RedisStatus", new { tenantId = ConfigManager.TENANTID, status = "connected" })["ResponseStatus"]);
        Scheduler.Until(() => Count("SELECT COUNT(*) FROM tbl_WARedisFailedRequest") == 0, 30, "the failed requests to be replayed");
        JArray templates = (JArray)Scheduler.Cache(FT.UserBL.Redis.CommonMethod.GetHashKey("SITemplate"), "SITemplate")[0];
        Assert.Equal("Derivatives", (string)templates[1]["sTemplateName"]);
        Assert.Equal(2, Scheduler.Cache(FT.UserBL.Redis.CommonMethod.GetHashKey("ColumnDetails"), "ColumnDetails")[0].Count());

        // Rerunning the sync directly now succeeds and clears every pending status row.
        RedisDataUploader.WARedisDataSync();
        scheduler.WaitFor("Redis sync for Column Details has completed.");
        Assert.Equal(0, Count("SELECT COUNT(*) FROM tbl_WARedisDataSyncStatus WHERE nStatus = 0"));
        RedisDataUploader.WARedisDataSync();
        System.Threading.Thread.Sleep(1500);
        // There are only two start lines in all, one from start-up and one from the first direct
        // call, so the second call logs no new SI Templates start.
        Assert.Equal(2, scheduler.Lines().FindAll(l => l.Contains("Redis sync for SI Templates has started.")).Count);
    }
}

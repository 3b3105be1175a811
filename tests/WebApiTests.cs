/*
 * Posts requests to the program's web API to check how it refuses them: requests with a blank
 * ManagerIP or no TransactionId come back as blank data with the default error code, and an
 * unknown upload type is refused with no status row written.
 */
using NetNetSL;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Scheduler")]
public class WebApiTests
{
    /// <summary>
    /// The fixture is requested but not kept, because the tests reach the API through Scheduler's
    /// static helpers.
    /// </summary>
    public WebApiTests(Scheduler scheduler)
    {
    }

    [Fact]
    public void Requests_without_their_key_field_are_answered_as_blank()
    {
        foreach (var (route, body) in new (string, object)[] { ("SyncManagerDataBOD", new { ManagerIP = "", TransactionId = "T1" }), ("RedisUploadTypeData", new { UploadType = "User" }) })
        {
            JObject answer = Scheduler.Post(route, body);
            Assert.False((bool)answer["ResponseStatus"]);
            Assert.Equal((int)ErrorCode.DEFAULT_ERROR_CODE, (int)answer["ResponseCode"]);
            Assert.Equal(new[] { "Request Data is Blank" }, answer["ErrorMessages"].ToObject<string[]>());
        }
    }

    [Fact]
    public void An_upload_type_that_is_not_known_is_refused_and_nothing_is_queued()
    {
        JObject answer = Scheduler.Post("RedisUploadTypeData", new { TransactionId = "T12", UploadType = "Users" });
        Assert.False((bool)answer["ResponseStatus"]);
        Assert.Equal(new[] { "Invalid Upload Type" }, answer["ErrorMessages"].ToObject<string[]>());
        Assert.Null(Scheduler.Scalar("SELECT nStatus FROM tbl_WARedisUploadStatus WHERE sTransactionId = 'T12'"));
    }
}

/*
 * Checks how QueryParametersJSON reads the parameters object of a WEBAPI request. It covers field
 * normalisation, the basic field checks, jKey validation and session-token decryption. Encrypt is
 * the inverse of CommonMethods.DecryptTDES, so whatever it produces can be decrypted by the code
 * under test.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using NetNetAdminScheduler;
using NetNetAdminScheduler.WEBAPI;
using NetNetSL;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("Scheduler")]
public class QueryParametersJSONTests
{
    /// <summary>Encrypts as the WEBAPI's callers do: Triple DES, ECB, PKCS7, under the MD5 hash of the key, in Base64</summary>
    private static string Encrypt(string plainText, string key)
    {
        using (var tdes = new TripleDESCryptoServiceProvider { Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key)), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    private static QueryParametersJSON Parse(string jData, string more = "")
    {
        // Builds {"parameters":{"jData":...}} with more spliced in as extra keys beside jData, so
        // more must begin with a comma when given.
        return new QueryParametersJSON(JObject.Parse("{\"parameters\":{\"jData\":" + jData + more + "}}"));
    }

    [Fact]
    public void Parameters_are_read_upper_cased_and_trimmed()
    {
        string jKey = Encrypt("<JKEY_SECRET>", "<TDES_KEY>");
        QueryParametersJSON query = Parse("{\"UserID\":\" u1 \",\"GroupID\":\"g1\",\"UCCClientID\":\"c1\"}", ",\"jKey\":\"" + jKey + "\",\"jSessionID\":\"S1\"");

        // " u1 " comes back as "U1", while the Base64 jKey is returned exactly as it was sent.
        Assert.Equal(new[] { "U1", "G1", "C1", "S1", jKey }, new[] { query.strUserId, query.strGroupId, query.strUCCUserId, query.strOCToken, query.Jkey });
        Assert.False(query.isDetailsReq);
        Assert.True(query.ValidateJkey(out RestGenericResponse response));
    }

    [Fact]
    public void Basic_fields_are_checked_the_group_only_when_asked()
    {
        var response = new RestGenericResponse();
        // With jSessionID missing, the check fails with that one message even though UserID and
        // GroupID are present.
        Assert.False(Parse("{\"UserID\":\"u1\",\"GroupID\":\"g1\"}").BasicFieldValidation(ref response));
        Assert.Equal(new[] { "JSessionID Id is not provided" }, response.Messages);

        response = new RestGenericResponse();
        Assert.True(Parse("{\"UserID\":\"u1\"}", ",\"jSessionID\":\"S1\"").BasicFieldValidation(ref response, false));
        // The same response is reused; the passing call above added no messages, so only the group
        // message is listed.
        Assert.False(Parse("{\"UserID\":\"u1\"}", ",\"jSessionID\":\"S1\"").BasicFieldValidation(ref response));
        Assert.Equal(new[] { "Group Id is not provided" }, response.Messages);
    }

    [Fact]
    public void A_wrong_or_unreadable_jKey_is_refused()
    {
        Assert.False(Parse("{}", ",\"jKey\":\"" + Encrypt("other", "<TDES_KEY>") + "\"").ValidateJkey(out RestGenericResponse response));
        Assert.Equal(new[] { "Invalid JWT Token Provided" }, response.Messages);
        // Text that is not Base64 takes the error path and gets a different message from a
        // well-formed but wrong key.
        Assert.False(Parse("{}", ",\"jKey\":\"not base64!\"").ValidateJkey(out response));
        Assert.Equal(new[] { "Error occured while excecution" }, response.Messages);
    }

    [Fact]
    public void An_encrypted_session_token_is_decrypted_when_the_flag_is_on()
    {
        // The flag is static, so it is reset in finally to keep the other tests in the collection
        // on OFF.
        ConfigManager.FINALYTICS_ENCOCTOKEN_FLAG = "ON";
        try
        {
            string token = Encrypt("S1", ConfigurationManager.AppSettings["OCTOKEN_TDES_KEY"]);
            Assert.Equal("S1", Parse("{}", ",\"jSessionID\":\"" + token + "\"").strOCToken);
        }
        finally
        {
            ConfigManager.FINALYTICS_ENCOCTOKEN_FLAG = "OFF";
        }
    }
}

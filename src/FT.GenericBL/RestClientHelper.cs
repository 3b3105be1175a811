using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace FT.GenericBL
{
    /// <summary>
    /// The cache service's answer
    /// </summary>
    public class NodeResponse
    {
        public bool isSuccess { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }

    public static class RestClientHelper
    {
        private static readonly HttpClient oHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Posts the JSON: null when the service can't be reached or times out, code "e-103" when it answers other than 200, else its answer
        /// </summary>
        public static async Task<T> PostAsync<T>(string strUrl, JObject json)
        {
            try
            {
                using (HttpResponseMessage oResponse = await oHttpClient.PostAsync(strUrl, new StringContent(json.ToString(), Encoding.UTF8, "application/json")))
                {
                    string strBody = await oResponse.Content.ReadAsStringAsync();
                    if (!oResponse.IsSuccessStatusCode)
                    {
                        return new JObject { { "isSuccess", false }, { "code", "e-103" }, { "message", (int)oResponse.StatusCode + " " + strBody } }.ToObject<T>();
                    }
                    return JObject.Parse(strBody).ToObject<T>();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("RestClientHelper.cs", "PostAsync " + strUrl, GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                return default(T);
            }
        }
    }
}

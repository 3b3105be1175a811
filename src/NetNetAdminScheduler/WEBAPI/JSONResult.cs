/*
 * Web API result that returns a fixed string as a UTF-8 text/plain response tied to the request.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Text;

namespace NetNetAdminScheduler.WEBAPI
{
    public class JSONResult : IHttpActionResult
    {
        private string _value;
        private HttpRequestMessage _request;

        public JSONResult(string value, HttpRequestMessage request)
        {
            this._value = value;
            this._request = request;
        }

        /// <summary>
        /// Builds the response at once and ignores the token; the status stays at the default, 200
        /// OK.
        /// </summary>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpResponseMessage()
            {
                Content = new StringContent(_value, Encoding.UTF8, "text/plain"),
                RequestMessage = _request
            });
        }
    }
}

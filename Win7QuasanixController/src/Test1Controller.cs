/*
 * Forwards each incoming Web API call to the absolute URL in the request's "path" header and
 * returns the remote response body as a string. Every action shares the action name "quasanix" and
 * differs only by verb. Each one passes its own Request to InitServiceClient, which builds an
 * HttpClient, copies the caller's headers, makes the matching outbound call, appends the body text
 * to a log file and returns it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace Win7.Quasanix.Controller
{
    public class Test1Controller : ApiController
    {
        private async Task<object> InitServiceClient(HttpRequestMessage request)
        {
            // These headers are not copied to the outbound client: "path" holds the target, and
            // Host is set from the target URI at the next step.
            string[] keys = new string[] { "path", "Connection", "Host" };
            // A request without "path" gets a 400 before any outbound call; a value that is not an
            // absolute URI makes the Uri constructor throw.
            if (!request.Headers.Contains("path"))
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            Uri baseAddress = new Uri( request.Headers.GetValues("path").FirstOrDefault());
            // The handler decompresses gzip-encoded responses, so ReadAsStringAsync sees plain
            // text.
            HttpClientHandler handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip };
            using (HttpClient httpClient = new HttpClient(handler))
            {
                httpClient.DefaultRequestHeaders.Host = baseAddress.Host;

                foreach (var header in request.Headers)
                {
                    if (!keys.Contains(header.Key))
                    {
                        // The full value list of each remaining caller header is sent as a default
                        // header on the outbound call.
                        httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                }
                HttpResponseMessage response;
                // Matches on the verb name; HEAD, PATCH and any other verb fall through to a GET.
                // PUT and POST pass the incoming content through unchanged.
                switch (request.Method.Method)
                {
                    case "GET":
                        {
                            response = await httpClient.GetAsync(baseAddress);
                        }
                        break;
                    case "PUT":
                        {
                            response = await httpClient.PutAsync(baseAddress, request.Content);
                        }
                        break;

                    case "POST":
                        {
                            response = await httpClient.PostAsync(baseAddress, request.Content);
                        }
                        break;
                    case "DELETE":
                        {
                            response = await httpClient.DeleteAsync(baseAddress);
                        }
                        break;
                    default:
                        {
                            response = await httpClient.GetAsync(baseAddress);
                        }
                        break;
                }
                var res = await response.Content.ReadAsStringAsync();
                // Every response body is appended with the system default encoding and no
                // separator between entries.
                System.IO.File.AppendAllText("D:\\log.txt", res, Encoding.Default);
                return res;
            }
        }

        [HttpGet, ActionName("quasanix")]
        public async Task<object> GetQuasanix()
        {
            return await InitServiceClient( this.Request);
        }

        /// <summary>
        /// The body sent outbound comes from Request.Content, not from the bound parameter.
        /// </summary>
        [HttpPost, ActionName("quasanix")]
        public async Task<object> PostQuasanix(object postData)
        {
            return await InitServiceClient(this.Request);
        }
        [HttpPut, ActionName("quasanix")]

        public async Task<object> PutQuasanix(object postData)
        {
            return await InitServiceClient(this.Request);
        }
        [HttpDelete, ActionName("quasanix")]

        public async Task<object> DeleteQuasanix()
        {
            return await InitServiceClient(this.Request);
        }
    }
}

/*
 * Forwards calls to the URL in the "path" header with a synchronous HttpWebRequest and returns the
 * response text. Incoming headers are not copied. For POST and PUT, the bound postData is turned
 * back into text and sent as a UTF-8 form-urlencoded body through the extend callback.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Text;
using System.Web.Http;
using System.IO;

namespace Win7.Quasanix.Controller
{
    public class TestController : ApiController
    {
        /// <summary>
        /// extend runs after the method is set and before GetResponse, so it can write a body; GET
        /// and DELETE pass null.
        /// </summary>
        private object InitServiceClient(HttpRequestMessage request, Action<HttpWebRequest> extend)
        {
            if (!request.Headers.Contains("path"))
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            // A URL with a scheme other than http or https yields a non-HTTP WebRequest, and the
            // cast throws.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(request.Headers.GetValues("path").First());
            httpRequest.Method = request.Method.Method;
            if (extend != null)
                extend(httpRequest);
            // GetResponse throws WebException for error status codes, so those reach the caller as
            // exceptions instead of body text.
            using (WebResponse response = httpRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        [HttpGet, ActionName("quasanix")]
        public object GetQuasanix()
        {
            return InitServiceClient(this.Request,null);
        }


        [HttpPost, ActionName("quasanix")]
        public object PostQuasanix(object postData)
        {
            return InitServiceClient(this.Request, httpRequest =>
            {
                // A null postData gives an empty body with ContentLength 0; "a=1" gives 3 bytes
                // and ContentLength 3.
                byte[] data = Encoding.UTF8.GetBytes(postData?.ToString() ?? "");
                if (data != null)
                {
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must be set before GetRequestStream opens the body stream.
                    httpRequest.ContentLength = data.Length;
                    using (Stream stream = httpRequest.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
            });
        }

        [HttpPut, ActionName("quasanix")]
        public object PutQuasanix(object postData)
        {
            return InitServiceClient(this.Request, httpRequest =>
            {
                byte[] data = Encoding.UTF8.GetBytes(postData?.ToString() ?? "");
                if (data != null)
                {
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    httpRequest.ContentLength = data.Length;
                    using (Stream stream = httpRequest.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
            });
        }

        [HttpDelete, ActionName("quasanix")]
        public object DeleteQuasanix()
        {
            return InitServiceClient(this.Request, null);
        }

    }
}

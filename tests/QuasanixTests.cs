/*
 * Runs the Startup host on one port and an HttpListener on the next port as the target named in
 * each request's path header. It then sends GET, POST, PUT, DELETE and a bodiless POST to
 * api/{controller}/quasanix. For each request it checks that the target sees the same method, sees
 * the body only where one was sent, and, for test1, sees the X-Caller header. It also checks that
 * the target's answer comes back to the client.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;
using Win7.Quasanix.Controller;
using Xunit;

namespace Win7.Tests
{
    public class QuasanixTests
    {
        [Fact]
        public Task Test1RouteForwardsEachMethod()
        {
            return Forwards("test1", 9101);
        }

        [Fact]
        public Task TestRouteForwardsEachMethod()
        {
            // Ports 9103 and 9104 differ from the other test's pair, so both hosts can run at
            // once.
            return Forwards("test", 9103);
        }

        private static async Task Forwards(string controller, int port)
        {
            string target = "http://127.0.0.1:" + (port + 1) + "/";
            using (WebApp.Start<Startup>("http://127.0.0.1:" + port + "/"))
            using (HttpListener listener = new HttpListener())
            using (HttpClient client = new HttpClient())
            {
                listener.Prefixes.Add(target);
                listener.Start();
                string[] methods = { "GET", "POST", "PUT", "DELETE", "POST" };
                for (int i = 0; i < methods.Length; i++)
                {
                    string method = methods[i];
                    HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + port + "/api/" + controller + "/quasanix");
                    message.Headers.Add("path", target);
                    message.Headers.Add("X-Caller", "caller");
                    // The last POST has no body.
                    bool hasBody = i == 1 || i == 2;
                    if (hasBody)
                        message.Content = new StringContent("\"sent\"", Encoding.UTF8, "application/json");
                    Task<HttpResponseMessage> sending = client.SendAsync(message);

                    // Requests queue on the started listener, so waiting after SendAsync loses
                    // none.
                    Task<HttpListenerContext> receiving = listener.GetContextAsync();
                    // If the client's call finished first, the host answered without reaching the
                    // target.
                    Assert.Same(receiving, await Task.WhenAny(receiving, sending));
                    HttpListenerContext context = await receiving;
                    Assert.Equal(method, context.Request.HttpMethod);
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Assert.Equal(hasBody, body.Contains("sent"));
                    if (controller == "test1")
                        Assert.Equal("caller", context.Request.Headers["X-Caller"]);
                    byte[] answer = Encoding.UTF8.GetBytes("answer to " + method);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();

                    HttpResponseMessage response = await sending;
                    Assert.Contains("answer to " + method, await response.Content.ReadAsStringAsync());
                }
            }
        }
    }
}

/*
 * Self-hosts an OWIN Web API at the first argument's URL, or localhost port 9001 without one,
 * until a console line is read; routes map api/{controller}/{action} and request bodies are always
 * buffered.
 */
using System;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Http.Owin;
using Microsoft.Owin.Hosting;
using Owin;

namespace Win7.Quasanix.Controller
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
            config.Services.Replace(typeof(IHostBufferPolicySelector), new BufferedInputPolicy());
            app.UseWebApi(config);
        }

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://localhost:9001/";
            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine(url);
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Re-listing the interface sends its calls to the hiding method below, not the base one.
        /// </summary>
        private class BufferedInputPolicy : OwinBufferPolicySelector, IHostBufferPolicySelector
        {
            public new bool UseBufferedInputStream(object hostContext)
            {
                return true;
            }
        }
    }
}

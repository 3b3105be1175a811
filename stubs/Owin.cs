// Stand-in for the OWIN self-host (Owin, Microsoft.Owin.Hosting, and UseWebApi of Microsoft.AspNet.WebApi.Owin),
// which no registry serves. WebApp.Start listens on the url with HttpListener and hands each request to
// Web API's own HttpServer, writing back its answer: routing, binding and the controllers are Web API's.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        HttpConfiguration Configuration { get; set; }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            // This stub only stores the configuration, so a later UseWebApi replaces an earlier
            // one. The Katana extension instead adds a Web API middleware to the pipeline.
            app.Configuration = configuration;
            return app;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        private class AppBuilder : global::Owin.IAppBuilder
        {
            public HttpConfiguration Configuration { get; set; }
        }

        public static IDisposable Start<TStartup>(string url)
        {
            AppBuilder app = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance(typeof(TStartup)), new object[] { app });
            HttpMessageInvoker server = new HttpMessageInvoker(new HttpServer(app.Configuration));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(server, context));
                }
            });
            return listener;
        }

        private static async Task Answer(HttpMessageInvoker server, HttpListenerContext context)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                request.Content = new StreamContent(context.Request.InputStream);
                foreach (string name in context.Request.Headers.AllKeys)
                {
                    if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name)))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, context.Request.Headers.GetValues(name));
                    }
                }
                using (HttpResponseMessage response = await server.SendAsync(request, CancellationToken.None))
                {
                    // Only the status, content type and body are written back here; other response
                    // headers are dropped. The Katana host writes all of them.
                    context.Response.StatusCode = (int)response.StatusCode;
                    if (response.Content != null)
                    {
                        context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}

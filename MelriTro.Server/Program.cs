using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace MelriTro.Server
{
    /// <summary>
    /// The FinX server host: does IIS's part with an HttpListener on the configured address and hands
    /// each request, with its headers and body, to Web API's HttpServer.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ServerAddress"] ?? "http://127.0.0.1:8080/svr/";
            using (var server = CreateServer(address))
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                // IIS's Windows authentication: the listener asks for and parses Basic credentials (HostPipeline).
                if (!string.Equals(ConfigurationManager.AppSettings["AuthType"], "SAML", StringComparison.OrdinalIgnoreCase))
                    listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                listener.Start();
                Console.WriteLine("FinX server listening on " + address);
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    Task.Run(() => Handle(server, context));
                }
            }
        }

        /// <summary>
        /// Builds Web API's HttpServer with the real WebApiConfig, rooted at the address's path (e.g. /svr).
        /// </summary>
        public static HttpServer CreateServer(string address)
        {
            var config = new HttpConfiguration(new HttpRouteCollection(new Uri(address).AbsolutePath));
            WebApiConfig.Register(config);
            config.MessageHandlers.Insert(0, new HostPipeline());
            config.EnsureInitialized();
            return new HttpServer(config);
        }

        private static async Task Handle(HttpServer server, HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // The path as the client sent it, as IIS hands it on (the listener's Url has unescaped %5C to a slash).
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), new Uri(context.Request.Url, context.Request.RawUrl));
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                }
                foreach (string name in context.Request.Headers)
                {
                    string[] values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                using (var invoker = new HttpMessageInvoker(server, false))
                using (var answer = await invoker.SendAsync(request, CancellationToken.None))
                {
                    response.StatusCode = (int)answer.StatusCode;
                    foreach (var header in answer.Headers.Concat(answer.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
                    {
                        if (header.Key == "Content-Length") continue;
                        foreach (var value in header.Value) response.AddHeader(header.Key, value);
                    }
                    if (answer.Content != null)
                    {
                        byte[] body = await answer.Content.ReadAsByteArrayAsync();
                        response.ContentLength64 = body.Length;
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(ex);
            }
            finally
            {
                response.Close();
            }
        }
    }
}

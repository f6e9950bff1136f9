using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using MelriTro.Auth;
using Microsoft.Owin;

namespace MelriTro.Server
{
    /// <summary>
    /// The host's part that IIS and its OWIN pipeline play: gives each request an HttpContext with the
    /// request's headers and body, runs the authentication middleware that AppSettings["AuthType"] selects (SAML for
    /// "SAML", else Windows, with the Basic-authenticated user as the Windows identity), and hands the request, with the headers the middleware injected, on to Web API.
    /// </summary>
    public class HostPipeline : DelegatingHandler
    {
        private static readonly PropertyInfo ReadOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            var uri = request.RequestUri;
            // The body is read once and buffered: System.Web and Web API's own content read the same bytes.
            byte[] body = request.Content?.ReadAsByteArrayAsync().Result;
            var received = new NameValueCollection();

            var owin = new OwinContext();
            owin.Request.Path = uri.AbsolutePath;
            owin.Request.Method = request.Method.Method;
            owin.Request.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            bool saml = string.Equals(ConfigurationManager.AppSettings["AuthType"], "SAML", StringComparison.OrdinalIgnoreCase);
            var basic = request.Headers.Authorization;
            if (!saml && basic != null && string.Equals(basic.Scheme, "Basic", StringComparison.OrdinalIgnoreCase) && basic.Parameter != null)
            {
                // IIS's Windows sign-in: the user name of the listener's Basic scheme, as HttpListenerBasicIdentity gives it.
                // A sign-in stand-in: no domain checks the password here.
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Parameter));
                owin.Request.User = new GenericPrincipal(new GenericIdentity(credentials.Split(':')[0], "Basic"), new string[0]);
            }
            foreach (var header in request.Headers.Concat(request.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
            {
                string value = string.Join(",", header.Value);
                received[header.Key] = value;
                owin.Request.Headers[header.Key] = value;
            }
            // System.Web takes the body's length from its header, which a chunked request lacks.
            if (body != null) received["Content-Length"] = body.Length.ToString();
            var httpContext = new HttpContext(new WorkerRequest(uri, request.Method.Method, received, body));
            NameValueCollection headers = httpContext.Request.Headers;
            // System.Web reads the headers in from the worker request at their first reading: that is done before the middleware changes them.
            _ = headers.Count;
            ReadOnly.SetValue(headers, false);
            HttpContext.Current = httpContext;

            OwinMiddleware authentication = saml
                ? (OwinMiddleware)new SamlAuthenticationMiddleware(new End())
                : new WindowsAuthenticationMiddleware(new End());
            authentication.Invoke(owin).Wait();

            foreach (string name in new[] { AuthConstants.HeaderTenantIdIdentifier, AuthConstants.HeaderTeamspaceIdIdentifier, AuthConstants.HeaderUserIdIdentifier })
            {
                request.Headers.Remove(name);
                if (headers[name] != null) request.Headers.TryAddWithoutValidation(name, headers[name]);
            }
            httpContext.User = owin.Request.User;
            request.GetRequestContext().Principal = owin.Request.User;
            return base.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// The request as IIS's worker request hands it to System.Web: the verb, the address, the headers and the whole body,
        /// from which System.Web reads Request.InputStream, Form and Files.
        /// </summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly Uri uri;
            private readonly string verb;
            private readonly NameValueCollection headers;
            private readonly byte[] body;

            public WorkerRequest(Uri uri, string verb, NameValueCollection headers, byte[] body) : base(uri.AbsolutePath.TrimStart('/'), uri.Query.TrimStart('?'), new StringWriter())
            {
                this.uri = uri;
                this.verb = verb;
                this.headers = headers;
                this.body = body;
            }

            public override string GetHttpVerbName() => verb;

            public override string GetServerName() => uri.Host;

            public override int GetLocalPort() => uri.Port;

            public override string GetKnownRequestHeader(int index) => headers[GetKnownRequestHeaderName(index)];

            public override string GetUnknownRequestHeader(string name) => headers[name];

            public override string[][] GetUnknownRequestHeaders() => headers.AllKeys.Where(name => GetKnownRequestHeaderIndex(name) < 0).Select(name => new[] { name, headers[name] }).ToArray();

            public override byte[] GetPreloadedEntityBody() => body;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }

        private class End : OwinMiddleware
        {
            public End() : base(null) { }

            public override Task Invoke(IOwinContext context) => Task.FromResult(0);
        }
    }
}

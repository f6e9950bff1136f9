/*
 * Tests of AuthCommonFunc's token handling and of the OWIN authentication middlewares and the Web
 * API authorization attribute, run with no database. The static constructor writes the identity
 * settings and one RSA key pair into AuthCommonFunc's private static fields, and the helpers build
 * the headers a client or a worker sends using that same key pair. Run sets up an HttpContext
 * whose request headers can be written, copies the incoming headers into it and into the OWIN
 * context, and passes the request through one middleware. The middleware adds its headers to that
 * HttpContext, so the tests read them back from the returned collection. The class's static state
 * is shared by every test.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using MelriTro.DAL.Entities.UG;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Xunit;

namespace MelriTro.Auth.Tests
{
    /// <summary>
    /// Runs without the FinX database: the identity configuration and key pair that AuthCommonFunc
    /// would load from the IdentityConfiguration and UG_Identifiers tables are given to it up front.
    /// </summary>
    public class AuthTests
    {
        /// <summary>
        /// One 2048-bit key pair for all tests: it signs the tokens, and it also encrypts the AES
        /// keys the helpers put in the h1, k and s1 headers.
        /// </summary>
        private static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider(2048);
        /// <summary>
        /// Key.Id is the key id that ClientHeaders puts in k; a header naming any other id has no
        /// matching key and must be refused.
        /// </summary>
        private static readonly Identifiers Key = new Identifiers { Id = Guid.NewGuid(), PublicIdentifier = "pub", PrivateIdentifier = Rsa.ToXmlString(true), PublicXmlIdentifier = Rsa.ToXmlString(false) };
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        static AuthTests()
        {
            var config = new List<IdentityConfiguration>();
            // Each entry is split at its '=' into key and value, so a value must hold no '='. The
            // request duration is 5 minutes in ticks: 5 × 60 × 10,000,000 = 3,000,000,000.
            foreach (var kv in new[] { "ExpiryForJwtTokenInMinutes=60", "RandomizeHeaders=1", "EncryptHeaders=1", "RequestDurationAllowed=" + TimeSpan.FromMinutes(5).Ticks })
                config.Add(new IdentityConfiguration { Key = kv.Split('=')[0], Value = kv.Split('=')[1] });
            // The field names are private to AuthCommonFunc; if one is renamed, GetField returns
            // null and this static constructor throws, so every test in the class fails.
            typeof(AuthCommonFunc).GetField("_IdentityConfigurations", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, config);
            typeof(AuthCommonFunc).GetField("_AssemtricKeys", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new List<Identifiers> { Key });
        }

        /// <summary>
        /// The expiry is passed as a tick count one day ahead, as a string.
        /// </summary>
        private static string Jwt() => AuthCommonFunc.CreateToken(Tenant, User, DateTime.UtcNow.AddDays(1).Ticks.ToString(), "alice", Key);

        /// <summary>The h1/k headers as the FinX client sends them: AES-encrypted h1, RSA-wrapped AES key.</summary>
        private static Dictionary<string, string[]> ClientHeaders(string publicKeyId)
        {
            // _v1 carries the user, _v2 the tenant and _v4 the teamspace; _v5 carries the current
            // UTC ticks.
            string h1 = "{\"O\":\"UITTRNAITK\",\"H\":{\"_v1\":\"" + User + "\",\"_v2\":\"" + Tenant + "\",\"_v3\":\"42\",\"_v4\":\"" + Teamspace + "\",\"_v5\":\"" + DateTime.UtcNow.Ticks + "\"}}";
            // 32 ASCII characters give a 256-bit AES key, and 16 give a 16-byte IV, the AES block
            // size. h1 is all ASCII, so its length equals its byte count in TransformFinalBlock.
            string aesKey = "0123456789abcdef0123456789abcdef", iv = "fedcba9876543210";
            byte[] cipher;
            using (var aes = new AesCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(aesKey), IV = Encoding.ASCII.GetBytes(iv) })
                cipher = aes.CreateEncryptor().TransformFinalBlock(Encoding.ASCII.GetBytes(h1), 0, h1.Length);
            // k has three parts separated by "#;#": the AES key encrypted with RSA (PKCS#1 v1.5,
            // since fOAEP is false), the IV as plain text, and the id of the public key.
            string k = Convert.ToBase64String(Rsa.Encrypt(Encoding.ASCII.GetBytes(aesKey), false)) + "#;#" + iv + "#;#" + publicKeyId;
            return new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                ["h1"] = new[] { HttpUtility.UrlEncode(Convert.ToBase64String(cipher)) },
                ["k"] = new[] { HttpUtility.UrlEncode(k) },
            };
        }

        /// <summary>The ServiceAuth and s1 headers as a worker's BaseService sends them: the issued service token, and its service id AES-encrypted.</summary>
        private static void AddServiceHeaders(Dictionary<string, string[]> headers)
        {
            // A new service id each time. Only the RSA-wrapped key and the issued token tie it to
            // the server.
            Guid service = Guid.NewGuid();
            string aesKey = "0123456789abcdef0123456789abcdef", iv = "fedcba9876543210";
            byte[] cipher;
            using (var aes = new AesCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(aesKey), IV = Encoding.ASCII.GetBytes(iv) })
                cipher = aes.CreateEncryptor().TransformFinalBlock(Encoding.ASCII.GetBytes(service.ToString()), 0, service.ToString().Length);
            // The service token is valid for 300 days and is signed with the same Key.
            string token = AuthCommonFunc.CreateServiceToken(service, DateTime.UtcNow.AddDays(300).Ticks.ToString(), "Worker", "NODE1", "Worker", Key);
            headers["ServiceAuth"] = new[] { HttpUtility.UrlEncode(token) };
            // s1 has four "#;#" parts: the wrapped AES key, the IV, the encrypted service id and
            // the key id.
            headers["s1"] = new[] { HttpUtility.UrlEncode(Convert.ToBase64String(Rsa.Encrypt(Encoding.ASCII.GetBytes(aesKey), false)) + "#;#" + iv + "#;#" + Convert.ToBase64String(cipher) + "#;#" + Key.Id) };
        }

        /// <summary>
        /// What a host does for IIS under Mono: an application virtual path (else Mono's System.Web cannot read
        /// appSettings while HttpContext.Current is set) and an HttpContext whose request headers can be changed.
        /// </summary>
        private static NameValueCollection NewHttpContext()
        {
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/svr/api/v1/ug/users", ""), new HttpResponse(new StringWriter()));
            NameValueCollection requestHeaders = HttpContext.Current.Request.Headers;
            // Request.Headers is read-only by default. Turning IsReadOnly off lets Run add the
            // incoming headers, and lets the middleware write headers that the test then reads.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(requestHeaders, false);
            return requestHeaders;
        }

        /// <summary>A request through a middleware: the incoming headers in both contexts, the injected ones read back.</summary>
        private static NameValueCollection Run(Func<OwinMiddleware, OwinMiddleware> middleware, Dictionary<string, string[]> headers, IOwinContext context)
        {
            NameValueCollection requestHeaders = NewHttpContext();
            // Only each header's first value is copied. The same value goes into both the
            // HttpContext and the OWIN request.
            foreach (var h in headers) { requestHeaders.Add(h.Key, h.Value[0]); context.Request.Headers[h.Key] = h.Value[0]; }
            // Wait rethrows any failure from the middleware wrapped in an AggregateException.
            middleware(new End(null)).Invoke(context).Wait();
            return requestHeaders;
        }

        /// <summary>
        /// The last stage of the pipeline; it completes without doing anything, so a test sees only
        /// the middleware's own effects.
        /// </summary>
        private class End : OwinMiddleware
        {
            public End(OwinMiddleware next) : base(next) { }
            public override Task Invoke(IOwinContext context) => Task.CompletedTask;
        }

        [Fact]
        public void IssuedJwtValidatesAndTamperedOneFails()
        {
            string token = Jwt();
            // The teamspace appears only in this h1-like JSON, while the tenant, user and name
            // come from the token; the assertion below checks that the header combines both.
            ExtractedHeader header = AuthCommonFunc.ValidateTokenAndAuthorize(token, "{\"O\":\"TTAIUITKRN\",\"H\":{\"a\":\"x\",\"b\":\"" + Teamspace + "\",\"c\":\"y\",\"d\":\"1\",\"e\":\"2\"}}");
            Assert.Equal(new[] { Tenant.ToString(), Teamspace.ToString(), User.ToString(), "alice" }, new[] { header.TenantId, header.TeamspaceId, header.UserId, header.Username });

            string[] parts = token.Split('.');
            // The payload is changed after signing, so the signature no longer matches it and
            // validation has to throw.
            parts[1] = Base64UrlEncoder.Encode(Base64UrlEncoder.Decode(parts[1]).Replace(Tenant.ToString(), Guid.NewGuid().ToString()));
            Assert.ThrowsAny<SecurityTokenException>(() => AuthCommonFunc.ValidateToken(string.Join(".", parts)));
        }

        [Fact]
        public void SamlMiddlewareInjectsUserHeadersForValidTokenOnly()
        {
            var valid = ClientHeaders(Key.Id.ToString());
            valid["Authorization"] = new[] { Jwt() };
            var context = new OwinContext();
            // With a valid token the middleware adds the tenant, teamspace and user headers, sets
            // TokenStatus to "Valid" and sets the OWIN request user.
            NameValueCollection injected = Run(n => new SamlAuthenticationMiddleware(n), valid, context);
            Assert.Equal(new[] { Tenant.ToString(), Teamspace.ToString(), User.ToString(), "Valid" }, new[] { injected["TenantId"], injected["TeamspaceId"], injected["UserId"], injected["TokenStatus"] });
            Assert.Equal("alice", context.Request.User.Identity.Name);

            // The trailing character breaks the signature. No user header may be injected, and the
            // request stays unauthenticated.
            valid["Authorization"] = new[] { Jwt() + "x" };
            context = new OwinContext();
            injected = Run(n => new SamlAuthenticationMiddleware(n), valid, context);
            Assert.Null(injected["TenantId"]);
            Assert.False(context.Request.User.Identity.IsAuthenticated);
        }

        [Fact]
        public void WindowsMiddlewareAcceptsServiceCallOnlyWithServerKey()
        {
            var headers = ClientHeaders(Key.Id.ToString());
            AddServiceHeaders(headers);
            Assert.Equal(Teamspace.ToString(), Run(n => new WindowsAuthenticationMiddleware(n), headers, new OwinContext())["TeamspaceId"]);

            // The key id matches no stored key, so the k header cannot be used and no UserId is
            // injected.
            headers = ClientHeaders(Guid.NewGuid().ToString());
            AddServiceHeaders(headers);
            Assert.Null(Run(n => new WindowsAuthenticationMiddleware(n), headers, new OwinContext())["UserId"]);
        }

        [Fact]
        public void SamlMiddlewareAcceptsServiceCallOnlyWithIssuedServiceToken()
        {
            var headers = ClientHeaders(Key.Id.ToString());
            // A ServiceAuth value that was never issued must be refused even though k and h1 are
            // valid.
            headers["ServiceAuth"] = new[] { "token" };
            Assert.Null(Run(n => new SamlAuthenticationMiddleware(n), headers, new OwinContext())["TeamspaceId"]);

            // AddServiceHeaders overwrites ServiceAuth with an issued token and adds s1, and the
            // same call is then accepted.
            AddServiceHeaders(headers);
            Assert.Equal(Teamspace.ToString(), Run(n => new SamlAuthenticationMiddleware(n), headers, new OwinContext())["TeamspaceId"]);
        }

        [Fact]
        public void WindowsMiddlewareRunsTheRestOfThePipelineOnceWhenItThrows()
        {
            NewHttpContext();
            var failing = new Failing();
            // The exception from downstream has to reach the caller, wrapped by Wait. The Calls
            // check shows that the middleware does not call the next stage again while handling
            // the error.
            var thrown = Assert.Throws<AggregateException>(() => new WindowsAuthenticationMiddleware(failing).Invoke(new OwinContext()).Wait());
            Assert.IsType<InvalidOperationException>(thrown.InnerException);
            Assert.Equal(1, failing.Calls);
        }

        [Fact]
        public void SamlMiddlewareRunsTheRestOfThePipelineOnceWhenItThrows()
        {
            NewHttpContext();
            var failing = new Failing();
            // A GenericIdentity with a non-empty name counts as authenticated, so the request
            // arrives already signed in.
            var thrown = Assert.Throws<AggregateException>(() => new SamlAuthenticationMiddleware(failing).Invoke(new OwinContext { Request = { User = new GenericPrincipal(new GenericIdentity("alice", "Federation"), null) } }).Wait());
            Assert.IsType<InvalidOperationException>(thrown.InnerException);
            Assert.Equal(1, failing.Calls);
        }

        /// <summary>
        /// Counts each call to Invoke and then throws, so a test can see how many times the
        /// pipeline ran on.
        /// </summary>
        private class Failing : OwinMiddleware
        {
            public int Calls;
            public Failing() : base(null) { }
            public override Task Invoke(IOwinContext context) { Calls++; throw new InvalidOperationException("downstream"); }
        }

        [Fact]
        public void WindowsAuthorizationRefusesAnonymousUser()
        {
            NewHttpContext();
            var config = new HttpConfiguration();
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/svr/api/v1/ug/users");
            request.SetConfiguration(config);
            var controller = new HttpControllerDescriptor(config, "Probe", typeof(ProbeController));
            // Builds an action context for ProbeController.Get with the given principal, on a
            // request tied to the same configuration.
            HttpActionContext Context(IPrincipal user) => new HttpActionContext(
                new HttpControllerContext(config, new HttpRouteData(new HttpRoute()), request) { ControllerDescriptor = controller, RequestContext = new HttpRequestContext { Principal = user } },
                new ReflectedHttpActionDescriptor(controller, typeof(ProbeController).GetMethod("Get")));

            // An empty name makes the GenericIdentity unauthenticated; the attribute must answer
            // with 401.
            var anonymous = Context(new GenericPrincipal(new GenericIdentity(""), null));
            new WindowsAuthorizationAttribute(false).OnAuthorization(anonymous);
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Response.StatusCode);

            var windowsUser = Context(new GenericPrincipal(new GenericIdentity("DOMAIN\\alice", "Negotiate"), null));
            new WindowsAuthorizationAttribute(false).OnAuthorization(windowsUser);
            // A named identity passes, and the attribute leaves Response null.
            Assert.Null(windowsUser.Response);
        }

        /// <summary>
        /// Exists only so that its Get method can provide a real action descriptor.
        /// </summary>
        public class ProbeController : ApiController
        {
            public string Get() => "ok";
        }
    }
}

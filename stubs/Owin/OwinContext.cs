// Stand-in for Owin / Microsoft.Owin (Katana): not that product; only the members this code base calls.
// A context is a view over an OWIN environment dictionary (keys "owin.Request*", "owin.Response*", "server.User"),
// so a host fills the dictionary (or the Request properties), runs a middleware and reads the same dictionary back.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        IHeaderDictionary Headers { get; }
        /// <summary>
        /// A plain string in this stub, where Katana's Path is a PathString.
        /// </summary>
        string Path { get; set; }
        string Method { get; set; }
        IPrincipal User { get; set; }
    }

    public interface IOwinResponse
    {
        IHeaderDictionary Headers { get; }
        int StatusCode { get; set; }
    }

    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }

        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }

        internal static IHeaderDictionary Headers(IDictionary<string, object> environment, string key)
        {
            object value;
            // A missing header dictionary is created and stored here, compared without regard to
            // case; Katana's Headers reads the dictionary the host put in the environment and
            // creates none.
            if (!environment.TryGetValue(key, out value) || value == null)
            {
                value = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                environment[key] = value;
            }
            return new HeaderDictionary((IDictionary<string, string[]>)value);
        }

        internal static T Get<T>(IDictionary<string, object> environment, string key)
        {
            object value;
            return environment.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }
    }

    public class OwinRequest : IOwinRequest
    {
        private readonly IDictionary<string, object> environment;

        public OwinRequest(IDictionary<string, object> environment)
        {
            this.environment = environment;
        }

        public IHeaderDictionary Headers => OwinContext.Headers(environment, "owin.RequestHeaders");

        public string Path
        {
            get { return OwinContext.Get<string>(environment, "owin.RequestPath"); }
            set { environment["owin.RequestPath"] = value; }
        }

        public string Method
        {
            get { return OwinContext.Get<string>(environment, "owin.RequestMethod"); }
            set { environment["owin.RequestMethod"] = value; }
        }

        /// <summary>The host's user ("server.User"); a request nobody authenticated has an anonymous user.</summary>
        public IPrincipal User
        {
            // A missing "server.User" gives an unauthenticated GenericPrincipal with an empty name
            // in this stub, where Katana's OwinRequest.User returns null.
            get { return OwinContext.Get<IPrincipal>(environment, "server.User") ?? new GenericPrincipal(new GenericIdentity(string.Empty), null); }
            set { environment["server.User"] = value; }
        }
    }

    public class OwinResponse : IOwinResponse
    {
        private readonly IDictionary<string, object> environment;

        public OwinResponse(IDictionary<string, object> environment)
        {
            this.environment = environment;
        }

        public IHeaderDictionary Headers => OwinContext.Headers(environment, "owin.ResponseHeaders");

        /// <summary>200 until a middleware sets another ("owin.ResponseStatusCode").</summary>
        public int StatusCode
        {
            get { object code; return environment.TryGetValue("owin.ResponseStatusCode", out code) && code is int ? (int)code : 200; }
            set { environment["owin.ResponseStatusCode"] = value; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Unity;

namespace MelriTro.Server
{
    /// <summary>
    /// Web API dependency resolver over the Unity container; each request scope is a child container,
    /// so hierarchical registrations (FinxContext) live for one request.
    /// </summary>
    public class UnityResolver : IDependencyResolver
    {
        private readonly IUnityContainer container;

        public UnityResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return new List<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            return new UnityResolver(container.CreateChildContainer());
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}

// Stand-in for Unity.Wcf: not that product; only the members this code base calls.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Unity.Wcf
{
    /// <summary>
    /// A ServiceHost whose service instances are resolved from the given container.
    /// </summary>
    public class UnityServiceHost : ServiceHost
    {
        public UnityServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            Description.Behaviors.Add(new ContainerInstanceBehavior(container, serviceType));
        }

        private sealed class ContainerInstanceBehavior : IServiceBehavior, IInstanceProvider
        {
            private readonly IUnityContainer container;
            private readonly Type serviceType;

            public ContainerInstanceBehavior(IUnityContainer container, Type serviceType)
            {
                this.container = container;
                this.serviceType = serviceType;
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
                {
                    if (dispatcherBase is ChannelDispatcher dispatcher)
                        foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                            endpoint.DispatchRuntime.InstanceProvider = this;
                }
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

            public object GetInstance(InstanceContext instanceContext) => container.Resolve(serviceType, null);

            public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);

            public void ReleaseInstance(InstanceContext instanceContext, object instance) { }
        }
    }
}

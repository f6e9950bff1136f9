using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MelriTro.QMS.QueueContracts;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IQueueService")]
public interface IQueueService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueueService/QueueListener", IsOneWay=true)]
    void QueueListener(MelriTro.QMS.QueueContracts.MessageType messageType, MelriTro.QMS.QueueContracts.QueueMessage exchangeData);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class QueueServiceClient : System.ServiceModel.ClientBase<IQueueService>, IQueueService
{
    public QueueServiceClient()
    {
    }

    public QueueServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName)
    {
    }

    public QueueServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }

    public QueueServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }

    public QueueServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }

    public void QueueListener(MelriTro.QMS.QueueContracts.MessageType messageType, MelriTro.QMS.QueueContracts.QueueMessage exchangeData)
    {
        base.Channel.QueueListener(messageType, exchangeData);
    }
}

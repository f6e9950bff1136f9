/*
 * Names a queue message kind; the name string serves as the configuration key for its queue
 * endpoint and as the Unity registration name of its receiver.
 */
namespace MelriTro.QMS.QueueContracts
{
    public enum MessageType
    {
        SubmitFile,
        Notification,
        WSWorkFlow,
        SubmitResponse,
        AutoRunFile,
        Infra,
        Worker,
        QueueJournaling,
        InfraUpdate,
        ISRequest,
        LocalSAPServiceRequest,
        AddScheduleCommand,
        WorkFlowCallback,
        DeleteFinxFR,
        SchedulerPoison,
        WorkflowRequest,
        WorkerQueue,
        WorkFlow,
        TenantQueue,
        EvictReplayData,
        ConfigCommand,
        Audit,
        ActivationCode
    }
}

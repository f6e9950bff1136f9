/*
 * Defines a single message type string constant, "Activation", for queue issues.
 */
namespace MelriTro.SharedInfra
{
    public struct InfraQueueIssueMessageType
    {
        public const string Activation = "Activation";
    }
}

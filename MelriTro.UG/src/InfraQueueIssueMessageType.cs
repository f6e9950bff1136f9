/*
 * Holds the string constant that names the Activation infra queue message type.
 */
namespace MelriTro.UG
{
    public struct InfraQueueIssueMessageType
    {
        public const string Activation = "Activation";
    }
}

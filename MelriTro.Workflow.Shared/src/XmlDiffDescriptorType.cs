/*
 * Internal descriptor kinds with implicit values Move 0, PrefixChange 1, NamespaceChange 2.
 */
namespace MelriTro.Workflow.Shared
{
    internal enum XmlDiffDescriptorType
    {
        Move,
        PrefixChange,
        NamespaceChange
    }
}

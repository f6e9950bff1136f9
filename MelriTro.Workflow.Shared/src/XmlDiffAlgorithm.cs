/*
 * Diff strategies with implicit values Auto 0, Fast 1, Precise 2; the default is Auto.
 */
namespace MelriTro.Workflow.Shared
{
    public enum XmlDiffAlgorithm
    {
        Auto,
        Fast,
        Precise
    }
}

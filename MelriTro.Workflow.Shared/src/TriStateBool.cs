/*
 * Three-valued answer with implicit values Yes 0, No 1, DontKnown 2; default is Yes.
 */
namespace MelriTro.Workflow.Shared
{
    internal enum TriStateBool
    {
        Yes, No, DontKnown
    }
}

/*
 * Callbacks that receive the workflow context and the process or assignment model when either
 * starts or completes.
 */
namespace MelriTro.Workflow 
{
    public interface IWorkflowListener
    {
        void ProcessStarted(Shared.WFContext theContext, Shared.WFProcessModel theProcess);
        void ProcessCompleted(Shared.WFContext theContext, Shared.WFProcessModel theProcess);
        void AssignmentStarted(Shared.WFContext theContext, Shared.WFAssignmentModel theAssignment);
        void AssignmentCompleted(Shared.WFContext theContext, Shared.WFAssignmentModel theAssignment);
    }
}

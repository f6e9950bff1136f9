namespace MelriTro.Workflow
{
    using MelriTro.DAL;
    using MelriTro.Workflow.Shared;

    public interface IActDefService
    {
        /// <summary>
        /// For a given definition node does the following:
        /// 1. Creates and stores a WF_Assignment
        /// 2. Associates the correct performer
        /// 3. Updates the sub process cache table, if needed.
        /// </summary>
        WF_Assignment CreateInstance(
            WFProcessModel processModel,
            Shared.WFActivityDefModel actDefModel,
            SVDateTime svDT);

        /// <summary>
        /// Asynchronous processing is allowed only for the 'main' activities in the workflow. 'Main' is defined as
        /// -ASSIGN, NOTIFY, APPROVAL, ACTIVITY
        /// -NOT BELOW a FORK.
        /// </summary>
        bool isASyncAllowed(System.Guid tenantId, Shared.WFActivityDefModel actDefModel);
    }
}

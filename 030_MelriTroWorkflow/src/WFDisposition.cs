using System;

namespace MelriTro.Workflow
{
    /// <summary>
    /// Every outcome callback is empty, so approving, completing, rejecting or cancelling a process
    /// triggers no follow-up action here.
    /// </summary>
    public class WFDisposition : MelriTro.Workflow.Shared.IWFDisposition
    {
        #region IWFDisposition Members

        public void Approved(Finx.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Completed(Finx.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Rejected(Finx.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Canceled(Finx.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        #endregion
    }
}

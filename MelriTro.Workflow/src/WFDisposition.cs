/*
 * Implements the four IWFDisposition outcome callbacks: approved, completed, rejected and
 * canceled. Each takes the workflow context, the process model, a container string and a reference
 * Guid.
 */
using System;

namespace MelriTro.Workflow
{
    public class WFDisposition : MelriTro.Workflow.Shared.IWFDisposition
    {
        #region IWFDisposition Members

        /// <summary>
        /// All four method bodies are empty, so each call returns at once and changes no state.
        /// </summary>
        public void Approved(MelriTro.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Completed(MelriTro.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Rejected(MelriTro.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        public void Canceled(MelriTro.Workflow.Shared.WFContext theContext, MelriTro.Workflow.Shared.WFProcessModel process, string container, Guid referenceId)
        {
        }

        #endregion
    }
}

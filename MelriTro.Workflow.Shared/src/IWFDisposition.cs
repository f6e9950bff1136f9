/*
 * Declares one callback per process outcome: approved, completed, rejected and canceled. Each
 * receives the context, the process model, a container name and a reference id.
 */
using System;

namespace MelriTro.Workflow.Shared
{
    public interface IWFDisposition
    {
        void Approved(WFContext theContext, WFProcessModel process, string container, Guid referenceId);

        void Completed(WFContext theContext, WFProcessModel process, string container, Guid referenceId);

        void Rejected(WFContext theContext, WFProcessModel process, string container, Guid referenceId);

        void Canceled(WFContext theContext, WFProcessModel process, string container, Guid referenceId);

    }
}

/*
 * Declares one factory method that builds a WFEvaluator from a process entity, its variables,
 * definition, context and date-time.
 */
using MelriTro.DAL;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    public interface IEvaluatorFactory
    {
        WFEvaluator GetEvaluator(WF_Process processEntity,
            IWFVariables iWFVariables,
            WFProcDefModel procDefModel,
            WFContext wfContext,
            Shared.SVDateTime svDT);
    }
}

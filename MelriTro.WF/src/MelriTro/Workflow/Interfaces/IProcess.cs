using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow.Interfaces
{
    /// <summary>
    /// Starts a process and completes its assignments (WFServiceController).
    /// </summary>
    public interface IProcess
    {
        Task Start(FinxContext finxContext);

        Task<bool> CompleteAssignment(Guid assignmentId, bool approve, string note);
    }
}

/*
 * Adds an add-or-update call for a process life cycle record and an async lookup keyed by process,
 * solution and definition ids.
 */
using System;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IProcessLifeCycleRepository:IRepository<ProcessLifeCycle>
    {
         void AddUpdateprocessLifeCycle(ProcessLifeCycle processLifeCycle);

        Task<ProcessLifeCycle> GetProcessLifeCycleView(Guid ProcessId, Guid SolutionId, Guid procdefid);
    }
}

/*
 * Runs a T job to a K result under a cancellation token; a running execution can be aborted.
 */
using System;
using System.Threading;

namespace Talberen.Core.ServerHelper.Interfaces
{
    public interface IJobExecutor<in T, out K>
    {
        K Execute(T job, string ProductType, CancellationToken token, Guid requestId, BackUpSoucre ConnectionString);

        bool AbortRunningExecution();
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelriTro.Scheduler
{
    /// <summary>
    /// Task scheduler that runs queued tasks on the thread pool with at most MaxConcurrency of them
    /// running at once; the rest wait in order.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        private readonly LinkedList<Task> pending = new LinkedList<Task>();
        private readonly int maxConcurrency;
        private int running;
        [System.ThreadStatic] private static bool onWorker;

        public LimitedConcurrencyLevelTaskScheduler(int maxConcurrency)
        {
            this.maxConcurrency = maxConcurrency < 1 ? 1 : maxConcurrency;
        }

        public override int MaximumConcurrencyLevel => maxConcurrency;

        protected override void QueueTask(Task task)
        {
            lock (pending)
            {
                pending.AddLast(task);
                if (running >= maxConcurrency) return;
                running++;
            }
            ThreadPool.UnsafeQueueUserWorkItem(_ => Drain(), null);
        }

        // One worker: runs pending tasks until none is left, then gives up its slot.
        private void Drain()
        {
            onWorker = true;
            while (true)
            {
                Task next;
                lock (pending)
                {
                    if (pending.Count == 0) { running--; onWorker = false; return; }
                    next = pending.First.Value;
                    pending.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }

        // Inline only on one of this scheduler's workers, so waiting elsewhere can't exceed the limit.
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!onWorker) return false;
            if (taskWasPreviouslyQueued && !TryDequeue(task)) return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (pending) return pending.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (pending) return pending.ToArray();
        }
    }
}

/*
 * Pairs a job status with a message.
 */
namespace MelriTro.SharedInfra.Scheduler
{
    public class JobStatusAndMesage
    {
        public JobStatus status { get; set; }

        public string JobMessage { get; set; }
    }
}

/*
 * Job outcome strings, each value prefixed with "Job_" unlike its member name.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct Job
    {
        public const string Rescheduled = "Job_Rescheduled";
        public const string Completed = "Job_Completed";
        public const string Error = "Job_Error";
    }
}

/*
 * Describes a job type by id, name and description. The name and description default to empty
 * strings and the id defaults to 0, and the setters perform no checks.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class JobType : Interfaces.IJobType
    {
        private string _jobDescription = string.Empty;
        private string _jobName = string.Empty;
        private int _jobTypeId;

        public string JobDescription { get { return _jobDescription; } set { _jobDescription = value; } }
        public string JobName { get { return _jobName; } set { _jobName = value; } }
        public int JobTypeId { get { return _jobTypeId; } set { _jobTypeId = value; } }
    }
}

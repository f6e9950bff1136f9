/*
 * Posts a T job result, with its submission model and job detail, to a base URL and returns a
 * success flag.
 */
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;

namespace Talberen.Core.ServerHelper.Interfaces
{
    public interface IJobResultPost<T>
    {
        bool PostResult(T postResult, SubmissionDataModel submissionDataModel, JobDetail jobDetail, string baseUrl);
    }
}

/*
 * Turns a JobDetail into T; the submission model is passed by ref, so implementations may replace
 * it.
 */
using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;

namespace Talberen.Core.ServerHelper.Interfaces
{
    public interface IJobConverter<out T>
    {
        T ConvertJobDetail(JobDetail jobDetail, ref SubmissionDataModel submissionDataModel, string baseurl);
    }
}

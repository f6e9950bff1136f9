/*
 * Checks a JobDetail before an autorun job. Rules are tested in order, and the first one that
 * fails sets ErrorCode and returns with IsValid false.
 */
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Business.Validator.Interface;
using Talberen.IntSvr.Business.Validator.Data;

namespace Talberen.IntSvr.Business.Validator
{
    public class AutoRunJobValidator : IValidator<JobDetail>
    {
        public ValidatorData Validate(JobDetail jobDetail)
        {
            ValidatorData validate = new ValidatorData();
            validate.IsValid = false;
            // Workflows jobs are exempt from this rule, and every other product type needs a
            // non-empty SapConnectionName.
            if (jobDetail.ProductType != ProductType.Workflows && string.IsNullOrEmpty(jobDetail.SapConnectionName))
            {
                validate.ErrorCode = "No_Connection_Name";
                return validate;
            }
            // DataFileId is required only for Nugg jobs.
            if (jobDetail.ProductType == ProductType.Nugg)
            {
                if (jobDetail.DataFileId == null)
                {
                    validate.ErrorCode = "NO_DataFileId";
                    return validate;
                }
            }
            if (jobDetail.DataFileLibraryId == null)
            {
                validate.ErrorCode = "NO_DataFileLibraryId";
                return validate;
            }
            // SpreadSheetRfc and SpreadSheetSoap jobs may omit the solution id. For example, a
            // SpreadSheetSoap job with a null DataFileSolutionId still passes.
            if (jobDetail.DataFileSolutionId == null)
            {
                if(!(jobDetail.JobType == JobType.SpreadSheetRfc || jobDetail.JobType == JobType.SpreadSheetSoap))
                {
                    validate.ErrorCode = "NO_DataFileSolutionId";
                    return validate;
                }
            }
            validate.IsValid = true;
            return validate;
        }
    }
}

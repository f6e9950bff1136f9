/*
 * NoWorkFlow is 0 and OOB 1, then the values jump to 99 and 101 to 103.
 */
namespace MelriTro.SharedInfra.Constant
{
    public enum WorkFlowType
    {
        NoWorkFlow = 0,
        OOB = 1,
        UserDefined = 99,
        ReviewAndPost = 101,
        TaskDocumentReview = 102,
        Library = 103,
    }
}

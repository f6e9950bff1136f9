/*
 * Starts at 1, so the default value 0 names no member.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum DataReviewProcessEnum
    {
        OutOfBox = 1,
        CustomWorkFlow = 2
    }
}

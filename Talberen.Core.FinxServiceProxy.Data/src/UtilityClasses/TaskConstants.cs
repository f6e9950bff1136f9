/*
 * Fixed display strings for task roles; as const values they are compiled into each caller.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public class TaskConstants
    {
        public const string SystemAccount = "System Account";
        public const string CreatorReviewer = "Reviewer/Creator";
        public const string None = "None";
    }
}

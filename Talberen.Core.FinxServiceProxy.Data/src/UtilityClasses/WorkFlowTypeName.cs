/*
 * Gives the three workflow types fixed string names, compiled into each caller that reads them.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public static class WorkFlowTypeName
    {
        public const string OutOfBoxWorkflow = "Out Of Box Workflow";

        public const string CustomWorkflow = "Custom Workflow";

        public const string NDRProcess = "No Data Review Process";
    }
}

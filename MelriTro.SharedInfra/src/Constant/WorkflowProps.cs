/*
 * All four members are static, so each instance of the struct carries no data, and every value
 * equals its field name.
 */
namespace MelriTro.SharedInfra.Constant
{
    // Constant struct to hold workflow view names
    public struct WorkflowProps
    {
        public static readonly string ZenteVexPreProcessView = "ZenteVexPreProcessView";
        public static readonly string ZenteVexResubmitView = "ZenteVexResubmitView";
        public static readonly string ZenteVexProcessStatusView = "ZenteVexProcessStatusView";
        public static readonly string ZenteVexPostProcessView = "ZenteVexPostProcessView";
    }
}

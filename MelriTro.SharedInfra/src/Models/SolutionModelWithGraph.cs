/*
 * Adds an array of workflow graph data to the members of SolutionModel.
 */
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.SharedInfra.Models
{
    public class SolutionModelWithGraph:SolutionModel
    {
        public WFGraphData[] GraphData { get; set; }
    }
}

using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    #region WFProcessDefinition
    /// <summary>
    /// The WFProcessDefinition interface
    /// </summary>
    public interface IWFProcDef
    {
        /// <summary>
        /// Performs a query for a given input expression(see SVWorkflow.dbml for the definition of the expression argument)
        /// </summary>
        Task<ProcDef> Query(WFContext context, Expression<System.Func<ProcDef, bool>> exp, Shared.SVDateTime svDT);
    }
    #endregion
}

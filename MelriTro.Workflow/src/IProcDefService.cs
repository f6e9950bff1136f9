using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.SVRemotable;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    #region ProcDef Service
    public interface IProcDefService
    {
        /// <summary>
        /// Publish
        /// </summary>
        Task<ServiceResponse<Guid>> Publish(FinxContext finxContext, XmlNode WorkflowXML, string theWorkflowImageXml, Guid solutionId, Guid deploymentProfileTeamspace, SolutionViewsInfo solutionViewsInfo, Guid? LibraryId, LibraryType libraryType);

        /// <summary>
        /// Gets the data file proc def
        /// </summary>
        Task<Shared.WFProcDefModel> GetDataFileProcessDef(string DocName);

        /// <summary>
        /// Gets the proc def
        /// </summary>
        Task<Shared.WFProcDefModel> GetProcessDefByName(string processName);

        /// <summary>
        /// Gets the proc def
        /// </summary>
        Task<Shared.WFProcDefModel> GetProcessDefByExcelSolutionId(Guid ExcelSolutionId);

        /// <summary>
        /// Gets the proc def
        /// </summary>
        Task<Shared.WFProcDefModel> GetProcDef(Guid id);

        /// <summary>
        /// Query for a proc definition based on the input context and the name.Note that the name is unique per tenant.
        /// </summary>
        Task<Shared.WFProcDefModel> Query(Shared.WFContext context, string processname, Shared.SVDateTime svDT, bool includeAll = true);

        /// <summary>
        /// Creates an instance of the process
        /// </summary>
        Shared.WFProcessModel CreateInstance(Shared.WFContext context, Shared.WFProcDefModel procDefModel, ProcessDataItemType ProcessDataItemType, string name, string originator, Guid referenceId, Guid itemId, Guid SolutionLibraryId, string miscInfo, string theSignature, byte[] theSalt, Guid? theParentProcessId, string theInheritanceLabel, Guid? theParentAssignmentId, string taskItemTitle = "taskItemTitleDefault");

        /// <summary>
        /// Gets the start node for a process definition
        /// </summary>
        Shared.WFActivityDefModel getStartNode(Shared.WFProcDefModel defObj);
        /// <summary>
        /// Reports whether a transaction is already open, so callers can avoid starting a second
        /// one with BeginTran.
        /// </summary>
        bool IsTransactionRunning();

        /// <summary>
        /// Starts a transaction
        /// </summary>
        IFinxDBTransactionManager BeginTran();

        /// <summary>
        /// Saves the change
        /// </summary>
        Task SaveChangesAsync();

        /// <summary>
        /// Gets the excel solutions
        /// </summary>
        /// <param name="finxContext"></param>
        /// <returns></returns>
        ServiceResponse<IQueryable<ExcelSolutionModel>> GetExcelSolutions(FinxContext finxContext);

        /// <summary>
        /// Gets the form solutions
        /// </summary>
        /// <param name="finxContext"></param>
        /// <returns></returns>
        ServiceResponse<IQueryable<FormSolutionModel>> GetFormSolutions(FinxContext finxContext);

        /// <summary>
        /// Get List of Talberen Web Services
        /// </summary>
        TalberenWebServiceDataCollection GetTalberenWebServices(string workflowDesign);

        /// <summary>
        /// Returns the workflow definition version tied to the spreadsheet solution.
        /// </summary>
        Task<ProcDef> GetWorkflwoVersionBySolutionId(Guid excelSolutionId);
        /// <summary>
        /// Looks a definition up by teamspace, library and name together, since a name alone may
        /// not be unique across libraries.
        /// </summary>
        WFProcDefModel GetProcessDefinationByName(string teamspaceName, string libraryName, string Name);
    }

    #endregion
}

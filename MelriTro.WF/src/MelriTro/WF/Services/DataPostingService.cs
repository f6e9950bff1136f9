/*
 * Posts a form's data to SAP through the web services configured in a process definition.
 * PostToSAP loads the form content for the "fz" view and the process definition, then reads the
 * web service names attached to the lookup bound to the given field. It calls the data posting
 * manager once per name and stops at the first call that does not succeed. Exceptions are not
 * rethrown: they become an ErrorNotHandled response that carries the error details.
 */
using Microsoft.Extensions.Logging;
using MelriTro.SVRemotable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Interfaces;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Services
{
    public class DataPostingService : IDataPostingService
    {
        private readonly FinxContext _finxContext;
        private readonly IFormService _formService;
        private readonly IProcDefService _procDefService;
        private readonly ILogger<DataPostingService> _logger;
        private readonly IWFDataPostingManager _wfDataPostingManager;

        public DataPostingService(FinxContext finxContext, IFormService formService, IProcDefService procDefService, IWFDataPostingManager wfDataPostingManager, ILogger<DataPostingService> logger)
        {
            _finxContext = finxContext;
            _formService = formService;
            _procDefService = procDefService;
            _wfDataPostingManager = wfDataPostingManager;
            _logger = logger;
        }

        /// <summary>
        /// procDefId must parse as a Guid; a malformed value throws FormatException inside the try
        /// block and comes back as ErrorNotHandled with the exception message. The result is the
        /// response from the last posting attempted, or the freshly constructed response if no
        /// service name is found.
        /// </summary>
        public async Task<ServiceResponse<DataPostingResultModel>> PostToSAP(string procDefId, string viewName, string fieldBinding, string formXml)
        {
            _logger.LogDebug("Entering");

            List<string> changedNodes = new List<string>();

            ServiceResponse<DataPostingResultModel> serviceResponse = new ServiceResponse<DataPostingResultModel>();

            try
            {
                //Read From Form
                var serviceResponseZombie = await _formService.GetFormZombiebyProcDefIDAsync(new Guid(procDefId), "fz", viewName);
                var procDef = await _procDefService.GetProcDef(new Guid(procDefId));
                var formZombie = serviceResponseZombie.Result.FormContentZombie;


                // get the talberen web servives from procdef file
                SVRemotable.TalberenWebServiceDataCollection allServices = _procDefService.GetTalberenWebServices(procDef.Design);
                ArrayList webServiceNameArray = new ArrayList();

                //the lookups available on the current form view
                Hashtable webserviceLookups = (Hashtable)formZombie.TalberenLookupControls[fieldBinding];
                // A serialized ArrayList under WebServiceNameArray takes precedence; only when it
                // is null or empty does the single WebServiceName entry apply. If both are empty,
                // the list stays empty and nothing is posted.
                if (webserviceLookups["WebServiceNameArray"] == null || ((string)webserviceLookups["WebServiceNameArray"]).Length == 0)
                {
                    _logger.LogDebug("BRANCH: WebServiceNameArray is null.");
                    webServiceNameArray = new ArrayList();
                    //For same sheet templates
                    if (webserviceLookups["WebServiceName"] != null && ((string)webserviceLookups["WebServiceName"]).Length > 0)
                    {
                        webServiceNameArray.Add((string)webserviceLookups["WebServiceName"]);
                    }
                }
                else
                {
                    webServiceNameArray = (ArrayList) SVUtility.Deserialize(typeof(ArrayList), (string) webserviceLookups["WebServiceNameArray"]);
                }


                foreach (string webserviceName in webServiceNameArray)
                {
                    string assemblyDirectory = CommonFunctions.GetDynamicAssemblyDirectory(procDefId);

                    // Each call replaces serviceResponse, so earlier successful responses are
                    // discarded and only the latest one is returned.
                    serviceResponse = await _wfDataPostingManager.PostToSap(procDef, allServices.GetDataByName(webserviceName), assemblyDirectory, formXml, _finxContext.LoggedInUserId);

                    // Stopping here means that with three services where the second fails, the
                    // third is never posted and the second's failure is returned.
                    if (serviceResponse.ResponseStatus != ResponseStatus.Success)
                        break;
                }


            }
            catch(WorkflowException wfException)
            {
                // Only the status and errors are overwritten, so any result from an earlier
                // posting remains on the returned object.
                serviceResponse.ResponseStatus = ResponseStatus.ErrorNotHandled;
                serviceResponse.Errors = wfException.Errors;
                _logger.LogError(wfException, "Workflow Exception occurred while posting to SAP");
                _logger.LogDebug("Exiting");
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = ResponseStatus.ErrorNotHandled;
                serviceResponse.Errors = new List<ErrorModel>()
                {
                    new ErrorModel(){ Message = ex.Message }
                };

                _logger.LogError(ex, "Exception occurred while posting to SAP");
                _logger.LogDebug("Exiting");
            }


            _logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}

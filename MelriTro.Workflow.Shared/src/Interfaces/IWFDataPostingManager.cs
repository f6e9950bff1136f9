/*
 * Defines an asynchronous contract for posting a workflow form's XML data to SAP, using the
 * process definition, web-service settings and a WSDL directory, and returns the posting result
 * inside a ServiceResponse.
 */
using System;
using System.Threading.Tasks;
using MelriTro.SVRemotable;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Shared.Models.Forms;


namespace MelriTro.Workflow.Shared.Interfaces
{
    public interface IWFDataPostingManager
    {
        /// <summary>
        /// Asynchronous; the logged-in user may be null.
        /// </summary>
        Task<ServiceResponse<DataPostingResultModel>> PostToSap(WFProcDefModel procDef, TalberenWebServiceData webServiceData, string wsdlDirectory, string formXml, Guid? loggedInUser);
    }
}

/*
 * A post-executor that changes permissions on the process's data file item for the process
 * originator through the authorization service. The process model is captured at construction, so
 * Execute uses that model's originator and data file id and reads nothing from the context it is
 * given.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF.Impl
{
    public class PostExecutorOriginatorDefaultPermission : IWFPostExecutor
    {
        private WFProcessModel process;
        private IAuthorizationService authorizationService;
        public PostExecutorOriginatorDefaultPermission(WFProcessModel theProcess, IAuthorizationService authorizationService) 
        {
            process = theProcess;
            this.authorizationService = authorizationService;
        }

        public void Execute(WFContext theContext)
        {
            string originatorId = process.Originator;
            Guid formDataItemId = process.DataFileId;
            long BY_DA_DEAC_WRITE = 36864L;

            // The mask, the 1, the null group id and true are passed exactly as written, and the
            // originator string serves as the user id.
            authorizationService.UpdateDataItemPermission(formDataItemId, BY_DA_DEAC_WRITE, 1, 
                                                                                             null, //group guid
                                                                                             true, originatorId);
        }

    }
}

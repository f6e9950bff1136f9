/*
 * Creates application default rows from the inputs whose action is SystemKeys and returns them
 * mapped to GetApplicationDefaults. Each selected input is first checked for a defined scope and
 * category. Its scope then decides which team space and library ids its row carries. Rows are
 * added to the data layer one by one, then saved together in a single SaveChangesAsync call. After
 * the save, an audit entry is written if auditing is enabled, and the rows are mapped into a
 * Created response.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        #region " Public Methods "
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> CreateApplicationDefaultAsync(ModifyApplicationDefaultWorkflowKey[] modifyWfKey)
        {
            logger.LogDebug("Entering");
            var inputs = modifyWfKey.ToList();
            // Inputs with any other KeyAction get no row and are absent from the result. If none
            // match, nothing is added, but the save still runs and an empty Created list comes
            // back.
            var systemKeys = inputs.FindAll(x => x.KeyAction == EnumKeyAction.SystemKeys);
            #region " Validate input "
            // Validation covers every selected input before any row is added. An undefined scope
            // or category therefore throws before Add is ever called.
            foreach (var inputAppDefaultWfKeys in systemKeys)
            {
                // Check for Input Validation
                if (!Enum.IsDefined(typeof(EnumScope), inputAppDefaultWfKeys.Scope))
                {
                    throw new FinxException("INVALID_SCOPE_TYPE", "Scope for the Workflow Key is not Valid");
                }
                if (!Enum.IsDefined(typeof(EnumKeyCategory), inputAppDefaultWfKeys.Category))
                {
                    throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type for the TeamSpace is not valid");
                }
            }
            #endregion

            #region " Create Workflow key "
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> response = new ServiceResponse<List<GetApplicationDefaults>>();
            // These are set for each input by the switch and then copied into its row. Tenant
            // scope clears both; Teamspace scope keeps only the team space.
            Guid? teamspaceId = null;
            Guid? solutionId = null;
            List<ApplicationDefaults> dbresults = new List<ApplicationDefaults>();
            foreach (var input in systemKeys)
            {
                switch (input.Scope)
                {
                    case EnumScope.Tenant:
                        teamspaceId = null;
                        solutionId = null;
                        break;
                    case EnumScope.Teamspace:
                        if (input.TeamspaceId == null)
                        {
                            response.ResponseStatus = ResponseStatus.BadRequest;
                            response.AddError("Teamspace_Not_Present", "Unable to find TeamSpace");
                            logger.LogDebug("Teamspace is null");
                        }
                        else
                        {
                            teamspaceId = input.TeamspaceId;
                            solutionId = null;
                        }
                        break;
                    case EnumScope.Library:
                        // This checks the input's team space and library, which the row stores.
                        if (input.TeamspaceId == null || input.SolutionId == null)
                        {
                            response.ResponseStatus = ResponseStatus.BadRequest;
                            response.AddError("Teamspace_Library_Not_Present", "TeamSpace or Library not available");
                            logger.LogDebug("Teamspace or Solution not provided");
                        }
                        else
                        {
                            teamspaceId = input.TeamspaceId;
                            solutionId = input.SolutionId;
                        }
                        break;
                }
                // Errors are checked after each input. The first input missing a required id ends
                // the method with BadRequest, so SaveChangesAsync is not reached for rows added
                // from earlier inputs.
                if (response.Errors.Count() > 0)
                {
                    return response;
                }

                byte resourceType = 0;
                // One timestamp is taken so CreatedDate and ModifiedDate match exactly on a new
                // row.
                DateTime utcNow = DateTime.UtcNow;
                // TenantId and LoggedInUserId are read with .Value, which throws
                // InvalidOperationException if the context holds null for either.
                ApplicationDefaults rootWfKeys = new ApplicationDefaults
                {
                    ApplicationDefaultsId = Guid.NewGuid(),
                    KeyCategory = (byte)input.Category,
                    TenantId = finxContext.TenantId.Value,
                    Scope = (byte)input.Scope,
                    TeamspaceId = teamspaceId,
                    SolutionId = solutionId,
                    ResourceType = resourceType,
                    CreatedBy = finxContext.LoggedInUserId.Value,
                    ModifiedBy = finxContext.LoggedInUserId.Value,
                    CreatedDate = utcNow,
                    ModifiedDate = utcNow,
                    KeyValue = input.KeyValue,
                    Key = input.KeyName
                };
                // The entity returned by Add is what gets kept, audited and mapped.
                rootWfKeys = applicationDefaultDal.Add(rootWfKeys);
                dbresults.Add(rootWfKeys);
                rootWfKeys = null;
            }

            // A single save commits all rows added in the loop together.
            await applicationDefaultDal.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                string auditValues = GetAuditAppDefaultValues(dbresults);
                // One entry covers the whole batch, so no single resource id or name is given; the
                // per-row details travel in auditValues.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ApplicationDefaults, Guid.Empty, string.Empty, auditValues, "Added New Config Key", EnumActivity.Create);
                auditValues = null;
            }

            // transform response
            var defaults = new List<GetApplicationDefaults>();
            dbresults.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            // Created is set only after the save has completed.
            response.ResponseStatus = ResponseStatus.Created;
            response.Result = defaults;

            logger.LogDebug("Exiting");
            return response;
            #endregion
        }
        #endregion
    }
}

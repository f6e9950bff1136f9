/*
 * Serves workflow keys and a related tenant setting stored as application default rows. The reads
 * build one tenant filter in WorkflowKeysOfTenant, get rows carrying solution and library names
 * from GetWorkflowConfigOptions, and map them in ToWorkflowDefaults. The writes pass the key
 * arrays to the shared ModifyApplicationDefaultWorkflowKey or CreateApplicationDefaultAsync. The
 * reads and the delete are each limited to one tenant, taken from finxContext except in
 * DeleteByKey, which takes it as a parameter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Workflow keys (resource type 0, as CreateApplicationDefaultAsync stores them) of the current tenant, with solution and library names.
        /// </summary>
        public ServiceResponse<IQueryable<GetWorkflowDefaults>> GetDefaultsOfWorkflowOdata()
        {
            var response = new ServiceResponse<IQueryable<GetWorkflowDefaults>>();
            // Rows are loaded with ToList and mapped in memory before AsQueryable. OData options
            // applied to this result therefore run over the loaded list, not in the database.
            response.Result = ToWorkflowDefaults(applicationDefaultDal.GetWorkflowConfigOptions(WorkflowKeysOfTenant()).ToList()).AsQueryable();
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }

        /// <summary>
        /// Workflow keys of the current tenant named keyName, at every scope.
        /// </summary>
        public async Task<ServiceResponse<List<GetWorkflowDefaults>>> GetDefaultsOfWorkflowForKey(string keyName)
        {
            var response = new ServiceResponse<List<GetWorkflowDefaults>>();
            // The key filter is added before ToListAsync, so it runs in the query. No scope filter
            // is applied, so rows of every scope with this name come back.
            var rows = await applicationDefaultDal.GetWorkflowConfigOptions(WorkflowKeysOfTenant()).Where(x => x.Key == keyName).ToListAsync();
            response.Result = ToWorkflowDefaults(rows);
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }

        /// <summary>
        /// Each key is created, changed or removed according to its KeyAction.
        /// </summary>
        public Task<ServiceResponse<List<GetApplicationDefaults>>> ModifyWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey)
        {
            return ModifyApplicationDefaultWorkflowKey(modifyWfKey);
        }

        public Task<ServiceResponse<List<GetApplicationDefaults>>> DeleteWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey)
        {
            // Delete goes through the same method as Modify, so each item's KeyAction, not this
            // entry point, decides whether the item is removed.
            return ModifyApplicationDefaultWorkflowKey(modifyWfKey);
        }

        public Task<ServiceResponse<List<GetApplicationDefaults>>> CreateWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey)
        {
            return CreateApplicationDefaultAsync(modifyWfKey);
        }

        /// <summary>
        /// Removes the tenant's own value of a key, so that its default applies again.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteByKey(byte enumCategory, Guid tenantId, string key)
        {
            var response = new ServiceResponse<bool>();
            // Only the tenant-scope rows of this tenant, category and key are matched, and rows of
            // other scopes stay untouched. The tenant comes from the parameter, not from
            // finxContext.
            var rows = await applicationDefaultDal.Get(x => x.TenantId == tenantId && x.Scope == (byte)EnumScope.Tenant
                                                         && x.KeyCategory == enumCategory && x.Key == key).ToListAsync();
            if (rows.Count == 0)
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("No_Defaults_Found", "There are no application defaults for this app");
                return response;
            }
            // Old values are read before the delete because the rows are gone after
            // SaveChangesAsync. When auditing is off, an empty string is passed instead.
            string oldValues = AuditLogger.IsAuditEnabled() ? GetAuditAppDefaultValues(rows) : string.Empty;
            applicationDefaultDal.DeleteRange(rows);
            await applicationDefaultDal.SaveChangesAsync();
            // The audit entry uses the logged-in user and Guid.Empty as the resource id, with an
            // empty new value.
            AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TenantDefaults, Guid.Empty, oldValues, string.Empty, "Config Key deleted succesfully", EnumActivity.Delete);
            response.Result = true;
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }

        /// <summary>
        /// The visible links of the tenant's "ManageLinks" setting.
        /// </summary>
        public async Task<ServiceResponse<List<ManageLinks>>> GetUserManageLinks(byte UserType)
        {
            var response = new ServiceResponse<List<ManageLinks>>();
            // SingleOrDefaultAsync throws if more than one row matches. A tenant must therefore
            // hold at most one tenant-scope ManageLinks row in this category.
            ApplicationDefaults manageLinksRow = await applicationDefaultDal
                .Get(x => x.TenantId == finxContext.TenantId && x.Scope == (byte)EnumScope.Tenant && x.ResourceType == (byte)EnumResourceType.Foundation && x.KeyCategory == (byte)ApplicationDefaultCategory.InfraServicesConfiguration && x.Key == "ManageLinks")
                .SingleOrDefaultAsync();
            if (manageLinksRow == null)
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                return response;
            }
            // KeyValue holds a JSON array of links, and links whose IsVisible is false are
            // dropped.
            response.Result = JsonConvert.DeserializeObject<List<ManageLinks>>(manageLinksRow.KeyValue).Where(x => x.IsVisible).ToList();
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }

        private Expression<Func<ApplicationDefaults, bool>> WorkflowKeysOfTenant()
        {
            // The tenant id is copied into a local, so the expression captures its value when the
            // filter is built, not when the query runs.
            Guid? tenantId = finxContext.TenantId;
            return x => x.TenantId == tenantId && x.ResourceType == 0;
        }

        private static List<GetWorkflowDefaults> ToWorkflowDefaults(List<ApplicationDefaultsForWorkflow> rows)
        {
            // Scope is turned from its stored number into the EnumScope member name; for example,
            // a stored EnumScope.Tenant value becomes "Tenant". A number without a named member
            // comes back as its digits.
            return rows.Select(d => new GetWorkflowDefaults
            {
                ApplicationDefaultsId = d.ApplicationDefaultsId,
                TenantId = d.TenantId,
                TeamspaceId = d.TeamspaceId,
                UserId = d.UserId,
                SolutionId = d.SolutionId,
                ResourceType = d.ResourceType,
                Scope = ((EnumScope)d.Scope).ToString(),
                Category = d.KeyCategory,
                KeyName = d.Key,
                KeyValue = d.KeyValue,
                LibraryName = d.Libraryname,
                SolutionName = d.Solutionname
            }).ToList();
        }
    }
}

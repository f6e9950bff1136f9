/*
 * Declares the contract for reading and writing application defaults. The signatures cover
 * team-space and global scopes, authorization fields, system usage, dev proficiency level, run and
 * design preferences, workflow keys and manage links. Every member wraps its result in
 * ServiceResponse, and all but the workflow OData query return Tasks. Most members take the
 * resource and category selectors as raw bytes. GetGlobalDefault is the exception and takes the
 * EnumResource and EnumKeyCategory types directly.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
  public  interface IApplicationDefaultsService
    {

        Task<ServiceResponse<List<GetApplicationDefaults>>> CreateAppDefaults(CreateApplicationDefaults ResourceDefaults);
        Task<ServiceResponse<List<GetApplicationDefaults>>> GetTeamSpaceDefault(Guid teamSpaceId, byte enumResource, byte enumKeyCategory);
        /// <summary>
        /// The update takes an array of entries for one team space and resource and returns a list,
        /// so a batch goes through in a single call.
        /// </summary>
        Task<ServiceResponse<List<GetApplicationDefaults>>> UpdateTeamSpaceDefault(UpdateApplicationDefaults[] updateApplicationsModel, Guid teamSpaceId, byte enumResource);
        Task<ServiceResponse<List<GetApplicationDefaults>>> GetGlobalDefault(EnumResource resourceType, EnumKeyCategory Category, Guid TenantId);
        /// <summary>
        /// The ByKey variant adds a string key to the team-space, resource and category selectors
        /// and returns a single entry instead of a list.
        /// </summary>
        Task<ServiceResponse<GetApplicationDefaults>> GetTeamSpaceDefaultByKey(Guid teamSpaceId, byte enumResource, byte enumKeyCategory, string Key);
        Task<ServiceResponse<PreferenceModel>> GetPreferences(Guid teamSpaceId, byte enumResource, byte enumKeyCategory);
        Task<ServiceResponse<List<GetApplicationDefaults>>> UpdateGlobalDefault(UpdateApplicationDefaults[] updateApplicationsModel, byte enumResource);
        /// <summary>
        /// Unlike UpdateGlobalDefault, this takes one UpdateCompanyBrandingDefaults model addressed
        /// by resource, category and key, and returns the single resulting entry.
        /// </summary>
        Task<ServiceResponse<GetApplicationDefaults>> UpdateGlobalDefaultByKey(UpdateCompanyBrandingDefaults updateApplicationsModel, byte enumResource, byte enumCategory , string key);
        Task<ServiceResponse<GetAuthorizationField>> GetDefaultsOfAuthorizationFields();
        Task<ServiceResponse<String>> GetDefaultOdcTemplate();
        Task<ServiceResponse<GetAuthorizationField>> AddDefaultsOfAuthorizationField(AddAuthorizationFieldDefault addAuthorizationFieldDefault);
        /// <summary>
        /// The new values come in the same AddAuthorizationFieldDefault type used for adding, and
        /// an int id picks the entry; the response type differs from the add method's.
        /// </summary>
        Task<ServiceResponse<UpdateAuthorizationFieldDefault>> UpdateDefaultsOfAuthorizationField(AddAuthorizationFieldDefault addAuthorizationFieldDefault ,int id);
        /// <summary>
        /// Takes an array of int ids so several authorization-field defaults go in one call,
        /// answering only with a bool.
        /// </summary>
        Task<ServiceResponse<bool>> DeleteDefaultsOfAuthorizationField(int[] deleteDefaultId);
        /// <summary>
        /// The system-usage, dev-proficiency, run-preference and design-preference pairs each read
        /// a model and take that same model type back on update, answering bool.
        /// </summary>
        Task<ServiceResponse<GetSystemUsage>> GetDefaultsOfSystemUsage();
        Task<ServiceResponse<bool>> UpdateDefaultsOfSystemUsage(GetSystemUsage updateSystemUsage);
        Task<ServiceResponse<GetdevProflevel>> GetDefaultsOfDevProfLevel();
        Task<ServiceResponse<bool>> UpdateDefaultsOfDevProfLevel(GetdevProflevel  updatedevprof);
        Task<ServiceResponse<GetRunPreference>> GetDefaultsOfPreferenceAndClientFeature();
        Task<ServiceResponse<bool>> UpdateDefaultsOfRunPreference(GetRunPreference updateRunPreference);
        Task<ServiceResponse<GetDesignPreference>> GetDefaultsOfDesignPreference();
        Task<ServiceResponse<bool>> UpdateDefaultsOfDesignPreference(GetDesignPreference updateDesignPreference);
        Task<ServiceResponse<GetApplicationDefaults>> GetGlobalApplicationDefaultByKey(byte enumResourceType, byte enumCategory, Guid tenantId, string key);
        /// <summary>
        /// ResetToDefault and DeleteByKey address an entry by category, tenant and key only, with
        /// no resource selector.
        /// </summary>
        Task<ServiceResponse<GetApplicationDefaults>> ResetToDefault(byte enumCategory, Guid tenantId, string key);
        /// <summary>
        /// This is the only synchronous member, and it returns an IQueryable so the caller can
        /// apply further query operators.
        /// </summary>
        ServiceResponse<IQueryable<GetWorkflowDefaults>> GetDefaultsOfWorkflowOdata();
        Task<ServiceResponse<List<GetWorkflowDefaults>>> GetDefaultsOfWorkflowForKey(string keyName);
        /// <summary>
        /// The modify, delete and create workflow-key members share the
        /// ModifyApplicationDefaultWorkflowKey array input and the list return.
        /// </summary>
        Task<ServiceResponse<List<GetApplicationDefaults>>> ModifyWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey);
        Task<ServiceResponse<List<GetApplicationDefaults>>> DeleteWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey);
        Task<ServiceResponse<List<GetApplicationDefaults>>> CreateWorkflowKey(ModifyApplicationDefaultWorkflowKey[] modifyWfKey);
        Task<ServiceResponse<bool>> DeleteByKey(byte enumCategory, Guid tenantId, string key);
        /// <summary>
        /// Manage links are read per UserType byte, read all at once by AdminManageLinks, and
        /// updated one link at a time.
        /// </summary>
        Task<ServiceResponse<List<ManageLinks>>> GetUserManageLinks(byte UserType);
        Task<ServiceResponse<List<ManageLinks>>> AdminManageLinks();
        Task<ServiceResponse<ManageLinks>> UpdateManageLinks(ManageLinks updateLinks);
    }
}

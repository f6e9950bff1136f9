/*
 * Manages templates scoped to the current teamspace held in the shared context: listing, lookup,
 * existence checks, add, update and bulk delete. Each method filters repository queries by the
 * context's teamspace, maps entities to view models through FRMap.mapper, and reports its outcome
 * as a ServiceResponse status rather than by throwing. Writes go through the repository's
 * SaveChangesAsync. When auditing is enabled, add, update and delete serialize selected fields to
 * JSON strings and record them as old and new values in the audit log.
 */
using AutoMapper;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public class TemplateService : ITemplateService
    {
        #region Member Variable
        private readonly ILogger<TemplateService> Logger;
        private readonly ITemplateRepository itemplateRepository = null;
        private readonly FinxContext finxContext = null;
        private readonly IAuditLog AuditLogger = null;
        #endregion



        public TemplateService(ITemplateRepository itemplateRepository, FinxContext finxContext, ILogger<TemplateService> Logger, IAuditLog auditLogger)
        {
            this.itemplateRepository = itemplateRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.AuditLogger = auditLogger;
            

        }
        /// <summary>
        /// The object argument is cast to ODataQueryOptions, which applies the client's filter,
        /// ordering and paging to the projection. Any other type throws InvalidCastException. No
        /// State filter is applied, so templates in every state for the teamspace and language are
        /// listed.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> GetAllTemplates(object odataQueryOptions,short languageId)
        {


            Logger.LogDebug("Entering");

            ServiceResponse<List<object>> serviceResponse = new ServiceResponse<List<object>>();
            var Response = (((ODataQueryOptions)odataQueryOptions).ApplyTo(itemplateRepository.Get(x => x.TeamspaceId == finxContext.TeamspaceId && x.LanguageId == languageId).Select(x => new GetAppTemplate
            {
                TemplateId = x.TemplateId,
                Name = x.Name,
                State = x.State,
                Subject = x.Subject,
                CodeName = x.CodeName,
                Value = x.Value,
                Description = x.Description,
                LanguageId = x.LanguageId,
                IsSystemCreatedTemplate = x.IsSystemCreatedTemplate,
                TeamspaceId = x.TeamspaceId,
                TenantId = x.TenantId,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                ModifiedBy = x.ModifiedBy,
                ModifiedDate = x.ModifiedDate
            })) as IQueryable).AsQueryable();


            // The non-generic ToListAsync overload from System.Data.Entity yields a List<object>,
            // which is why the result is typed as List<object> rather than a list of templates.
            serviceResponse.Result = await Response.ToListAsync();
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Finds only active templates in the current teamspace by id, with no language filter. A
        /// miss is returned as NOT_FOUND with the Template_NotFound error.
        /// </summary>
        public async Task<ServiceResponse<GetAppTemplate>> GetById(Guid templateId)
        {
            Logger.LogDebug("Entering");
          
            ServiceResponse<GetAppTemplate> serviceResponse = new ServiceResponse<GetAppTemplate>();
            AppTemplate TemplateDal = await itemplateRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId && x.TemplateId == templateId && x.State == (short)DAL.Entities.Constants.State.Active);
            if (TemplateDal == null)
            {
                Logger.LogError("Template with id " + templateId + " doesn't exists");
                serviceResponse.AddError("Template_NotFound", "Template with id " + templateId + " doesn't exists").ResponseStatus = ResponseStatus.NOT_FOUND;
                return serviceResponse;
            }
           
            serviceResponse.Result = FRMap.mapper.Map<AppTemplate, GetAppTemplate>(TemplateDal);
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;
         
        }


        /// <summary>
        /// The lookup also requires the given language and an active state. An id that exists in
        /// another language is therefore reported as not found.
        /// </summary>
        public async Task<ServiceResponse<GetAppTemplate>> Update(short languageId,Guid templateId, UpdateAppTemplate templateToUpdate)
        {
            Logger.LogDebug("Entering");
            string oldValues = string.Empty;
            ServiceResponse<GetAppTemplate> serviceResponse = new ServiceResponse<GetAppTemplate>();
            AppTemplate TemplateDal = await itemplateRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId && x.LanguageId == languageId && x.TemplateId == templateId && x.State == (short)DAL.Entities.Constants.State.Active);
            UpdateAppTemplate templateModel = FRMap.mapper.Map<AppTemplate, UpdateAppTemplate>(TemplateDal);
            // The old values must be captured here, before the assignments below overwrite the
            // tracked entity. A snapshot taken after them would equal the new values.
            if (TemplateDal != null && AuditLogger.IsAuditEnabled())
            {
                oldValues = UpdateTemplate_ModelValues(templateModel);
            }
            if (TemplateDal == null)
            {
                Logger.LogError("Template with id " + templateId + " doesn't exists");
                serviceResponse.AddError("Template_NotFound", "Template with id " + templateId + " doesn't exists").ResponseStatus = ResponseStatus.NOT_FOUND;
                return serviceResponse;
            }
            // Only Description, Subject and Value are taken from the request. Name, CodeName,
            // State and language keep their stored values, and the modifier and timestamp come
            // from the context and the UTC clock.
            TemplateDal.Description = templateToUpdate.Description;
            TemplateDal.ModifiedBy = (Guid)this.finxContext.LoggedInUserId;
            TemplateDal.ModifiedDate = DateTime.UtcNow;
            TemplateDal.Subject = templateToUpdate.Subject;
            TemplateDal.Value = templateToUpdate.Value;
            await itemplateRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                // The new values are serialized from the request model with the same three fields
                // as the old values, so the audit entry compares like with like.
                string newValues = UpdateTemplate_ModelValues(templateToUpdate);
                AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.EmailTemplate, default(Guid), oldValues, newValues, "Email Template Updated", EnumActivity.Update);
            }

            serviceResponse.Result = FRMap.mapper.Map<AppTemplate, GetAppTemplate>(TemplateDal);
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;

        }


        /// <summary>
        /// Rejects a create when an active template with the same name already exists for the
        /// teamspace and language. That case is returned as INTERNAL_SERVER_ERROR with a
        /// duplicate-name error code, and nothing is saved.
        /// </summary>
        public async Task<ServiceResponse<GetAppTemplate>> AddTemplate(AddAppTemplate addAppTemplate)
        {
            Logger.LogDebug("Entering");
            // A create has no prior state, so the audit's old values stay empty.
            string oldValues = string.Empty;
            ServiceResponse<GetAppTemplate> serviceResponse = new ServiceResponse<GetAppTemplate>();


            AppTemplate TemplateDal = await itemplateRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.LanguageId == addAppTemplate.LanguageId && x.Name == addAppTemplate.Name && x.State == (short)DAL.Entities.Constants.State.Active);
            if (TemplateDal != null)
            {
                Logger.LogError("Template with name " + addAppTemplate.Name + " already exists");
                serviceResponse.AddError("EmailTemplate_Name_Duplicate_For_Language_And_Teamspace", "Template with name " + addAppTemplate.Name + " already exists").ResponseStatus = ResponseStatus.INTERNAL_SERVER_ERROR;
                return serviceResponse;
            }

            AppTemplate template = FRMap.mapper.Map<AddAppTemplate, AppTemplate>(addAppTemplate);
            // CodeName is set to the display name, which is what lets GetByName (which matches on
            // CodeName) find user-created templates by their name.
            template.CodeName = addAppTemplate.Name;
            // The id, state, tenant, teamspace and creator fields come from the server and the
            // context, overriding anything the mapper copied from the request. The template is
            // flagged as not system-created.
            template.TemplateId = Guid.NewGuid();
            template.State = (short)DAL.Entities.Constants.State.Active;
            template.TenantId = finxContext.TenantId.Value;
            template.TeamspaceId = finxContext.TeamspaceId.Value;
            template.IsSystemCreatedTemplate = false;
            template.CreatedBy = (Guid)this.finxContext.LoggedInUserId;
            template.CreatedDate = DateTime.UtcNow;
            template.ModifiedBy = (Guid)this.finxContext.LoggedInUserId;
            template.ModifiedDate = DateTime.UtcNow;
            // Add only stages the entity, and nothing reaches the store until SaveChangesAsync
            // completes.
            itemplateRepository.Add(template);
            await itemplateRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = AddTemplate_ModelValues(addAppTemplate);
                AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.EmailTemplate, default(Guid), oldValues, newValues, "Email Template Created", EnumActivity.Create);
            }

            serviceResponse.Result = FRMap.mapper.Map<AppTemplate, GetAppTemplate>(template);
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// A found template sets SUCCESS and a true result with no error, while a missing one gets
        /// an error and NOT_FOUND; callers tell the two apart by status.
        /// </summary>
        public async Task<ServiceResponse<Boolean>> head(string name,int languageId)
        {

            ServiceResponse<Boolean> serviceResponse = new ServiceResponse<Boolean>();
            // Matches on Name with an int language id and an active state, unlike GetByName, which
            // matches CodeName. For templates created through AddTemplate, both names hold the
            // same value.
            AppTemplate TemplateDal = await itemplateRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.LanguageId == languageId && x.Name == name && x.State == (short)DAL.Entities.Constants.State.Active);

            if (TemplateDal != null)
            {
                Logger.LogDebug("Entering");

               
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = true;

                return serviceResponse;
            }

            Logger.LogError("Template with name " + name + " does not exists");
            serviceResponse.AddError("Template_NotFound", "Template " + name + " doesNot exists!").ResponseStatus = ResponseStatus.NOT_FOUND;

           
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }


        /// <summary>
        /// Looks up an active template by CodeName, trimming the input first, so " welcome "
        /// matches a stored "welcome". A stored value with surrounding spaces would not match.
        /// </summary>
        public async Task<ServiceResponse<GetAppTemplate>> GetByName(short languageId, string templateName)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<GetAppTemplate> serviceResponse = new ServiceResponse<GetAppTemplate>();
            AppTemplate TemplateDal = await itemplateRepository.GetSingle(x => x.TeamspaceId == finxContext.TeamspaceId && x.CodeName == templateName.Trim() && x.LanguageId == languageId && x.State == (short)DAL.Entities.Constants.State.Active);
            if (TemplateDal == null)
            {
                // Unlike GetById, a miss here adds no error and uses RECORDNOTFOUND, so callers
                // must check the status rather than an error list.
                serviceResponse.ResponseStatus = ResponseStatus.RECORDNOTFOUND;
                return serviceResponse;
            }
            serviceResponse.Result = FRMap.mapper.Map<AppTemplate, GetAppTemplate>(TemplateDal);
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Returns an unexecuted query over all states for the teamspace and language. The caller
        /// composes and enumerates it, so the repository's underlying context must still be usable
        /// at that point.
        /// </summary>
        public ServiceResponse<IQueryable<GetAppTemplate>> GetAppTemplate(short languageId)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<IQueryable<GetAppTemplate>> serviceResponse = new ServiceResponse<IQueryable<GetAppTemplate>>();
            IQueryable<GetAppTemplate> Response = itemplateRepository.Get(x => x.TeamspaceId == finxContext.TeamspaceId && x.LanguageId == languageId ).Select(x => new GetAppTemplate
            {
                TemplateId = x.TemplateId,
                Name = x.Name,
                State = x.State,
                Subject = x.Subject,
                CodeName = x.CodeName,
                Value = x.Value,
                Description = x.Description,
                LanguageId = x.LanguageId,
                IsSystemCreatedTemplate = x.IsSystemCreatedTemplate,
                TeamspaceId = x.TeamspaceId,
                TenantId = x.TenantId,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                ModifiedBy = x.ModifiedBy,
                ModifiedDate = x.ModifiedDate
            })?.AsQueryable();

            serviceResponse.Result = Response;
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            Logger.LogDebug("Exiting");
            return serviceResponse;

        }
        /// <summary>
        /// Hard-deletes rows whose ids are in the array and which belong to both the context's
        /// teamspace and tenant, regardless of State. The delete is all or nothing.
        /// </summary>
        public async Task<ServiceResponse<Boolean>> DeleteTemplates(Guid[] templateId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<Boolean> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;
            IQueryable<AppTemplate> TemplateDalToDelete = itemplateRepository.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && templateId.Contains(x.TemplateId) && x.TenantId == finxContext.TenantId.Value);
            // Count compares matching rows against the array length. With three ids, one of them
            // from another teamspace, 2 < 3 gives FORBIDDEN and nothing is deleted. Passing [a, a]
            // also fails, since one row is less than two. An empty array gives 0 < 0, which
            // passes, deletes nothing and returns success.
            if (TemplateDalToDelete == null || TemplateDalToDelete.Count() < templateId.Count())
            {
                serviceResponse.AddError("Irrelevant_templateID", " Irrelevant_templateID").ResponseStatus = ResponseStatus.FORBIDDEN;
                return serviceResponse;
            }
            List<AddAppTemplate> templateToDelete = new List<AddAppTemplate>();
            if (TemplateDalToDelete != null)
            {
                // Materializes the rows and maps them to models before deletion, because once they
                // are deleted the audit snapshot can no longer be built from them.
                var templatesModel = TemplateDalToDelete.ToList();
                if (templatesModel.Any(x => x != null))
                {
                    templatesModel.ForEach(x => templateToDelete.Add(FRMap.mapper.Map<AppTemplate, AddAppTemplate>(x)));
                }


            }
            string oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = ListTemplate_ModelValues(templateToDelete);
            }

            // The same query, already counted and listed, is handed to DeleteRange, so the store
            // is queried again before the removals are saved.
            itemplateRepository.DeleteRange(TemplateDalToDelete);
            await itemplateRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                AuditLogger.Audit(this.finxContext.LoggedInUserId, EnumResourceType.EmailTemplate, default(Guid), oldValues, String.Empty,  "Template/Email template deleted", EnumActivity.Delete);
            }


               serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Serializes only Description, Value and Subject into compact JSON, with reference loops
        /// ignored, for use as an audit value string.
        /// </summary>
        private string UpdateTemplate_ModelValues(UpdateAppTemplate template_Model)
        {
            Logger.LogDebug("Entering");
            string AllValues = "";
            var newModel = new { template_Model.Description, template_Model.Value,template_Model.Subject };
            AllValues += Newtonsoft.Json.JsonConvert.SerializeObject(
                 newModel,
                     Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                        });
            Logger.LogDebug("Exiting");
            return AllValues;

        }
        /// <summary>
        /// Same as the update helper, but also includes LanguageId, because a created template's
        /// language is part of what was recorded.
        /// </summary>
        private string AddTemplate_ModelValues(AddAppTemplate template_Model)
        {
            Logger.LogDebug("Entering");
            string AllValues = "";
            var newModel = new { template_Model.Description, template_Model.Value, template_Model.Subject, template_Model.LanguageId };
            AllValues += Newtonsoft.Json.JsonConvert.SerializeObject(
                 newModel,
                     Newtonsoft.Json.Formatting.None,
                        new Newtonsoft.Json.JsonSerializerSettings
                        {
                            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                        });
            Logger.LogDebug("Exiting");
            return AllValues;

        }
        /// <summary>
        /// Appends one compact JSON object per template with no separator or enclosing array, for
        /// example {"Description":...}{"Description":...}. The result is therefore not a single
        /// JSON document, and an empty list yields an empty string.
        /// </summary>
        private string ListTemplate_ModelValues(List<AddAppTemplate> template_Model)
        {
            Logger.LogDebug("Entering");
            string AllValues = "";
            foreach (AddAppTemplate template in template_Model)
            {
                var newModel = new { template.Description, template.Value, template.Subject, template.LanguageId };
                AllValues += Newtonsoft.Json.JsonConvert.SerializeObject(
                     newModel,
                         Newtonsoft.Json.Formatting.None,
                            new Newtonsoft.Json.JsonSerializerSettings
                            {
                                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
                            });
            }
            Logger.LogDebug("Exiting");
            return AllValues;

        }

    }
}

/*
 * Manages job titles for the current tenant: create, existence check by name, rename, bulk delete
 * and listing, each returning a ServiceResponse with a status, a result and any error code. Each
 * query filters on finxContext.TenantId, so titles of other tenants are neither matched nor
 * changed. Writes go through titleDal (Add or DeleteRange, then SaveChangesAsync). When auditing
 * is enabled, GetAuditTitleValues serializes the affected names to JSON and passes them to
 * AuditLogger as old or new values.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class TitleService : ITitleService
    {
        private readonly ITitleRepository titleDal= null;
        /// <summary>
        /// Supplies TenantId and LoggedInUserId for the current request; CreateTitle reads
        /// TenantId.Value, so a create needs a tenant to be set.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly ILogger<TitleService> Logger;
        private readonly IAuditLog AuditLogger = null;

        public TitleService(ITitleRepository titleDal, FinxContext finxContext, ILogger<TitleService> Logger, IAuditLog auditLogger)
        {
            this.titleDal = titleDal;
            this.finxContext = finxContext;
            this.Logger = Logger;
            AuditLogger = auditLogger;
        }
        public async Task<ServiceResponse<Title_Model>> CreateTitle(TitlePost title, bool flag = true)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<Title_Model> response = new ServiceResponse<Title_Model>();
            // The duplicate check compares the trimmed name within the tenant, so "Manager "
            // clashes with an existing "Manager"; title.Name must not be null, since Trim is
            // called on it.
            MelriTro.DAL.Title isExitsTitleName = await titleDal.Get(x=>x.TenantId==finxContext.TenantId&& x.Name==title.Name.Trim()).SingleOrDefaultAsync();
            if (isExitsTitleName != null)
            {
                Logger.LogDebug("Title name {0} already exists", title.Name);
                response.ResponseStatus = ResponseStatus.Duplicate;
                response.AddError("Title_Name_Duplicate", $"Job Title Name {title.Name} already exists");
                return response;
            }
            // After mapping, Name, TitleId and TenantId are overwritten, so these always come from
            // the server side and the trimmed input, not from whatever the mapper copied.
            MelriTro.DAL.Title Title_Dal = UGMap.mapper.Map<DAL.Title>(title);
            Title_Dal.Name = title.Name.Trim();
            Title_Dal.TitleId = Guid.NewGuid();
            Title_Dal.TenantId = finxContext.TenantId.Value;
          
            Title_Dal= titleDal.Add(Title_Dal);
            // With flag false the title is only added to the repository; it is neither saved nor
            // audited here, and persisting it is left to a later SaveChangesAsync on the same
            // repository.
            if (flag)
            {
                await titleDal.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = GetAuditTitleValues(Title_Dal);
                    // A create has no previous state, so only newValues is filled.
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.JobTitle, Guid.Empty, "", newValues, "", EnumActivity.Create);
                }
            }
            Title_Model title_Model = UGMap.mapper.Map<Title_Model>(Title_Dal);
            response.ResponseStatus = ResponseStatus.Created;
            response.Result = title_Model;
            // Identifier carries the new TitleId as a string, so callers get the generated key
            // without reading Result.
            response.Identifier = Title_Dal.TitleId.ToString();
         
            Logger.LogDebug("JobTitle is created, Newly created Title Name : {0}", response.Result.Name);
            Logger.LogDebug("Exiting");
            return response;
        }


        public async Task<ServiceResponse<bool>> Head(string titleName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            // Unlike create and edit, the name is compared as given, without trimming, so "
            // Manager" does not match "Manager".
            MelriTro.DAL.Title title = await titleDal.Get(x => x.TenantId == finxContext.TenantId && x.Name==titleName).SingleOrDefaultAsync();
            if (title != null)
            {
                response.Result = true;
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                Logger.LogDebug("Title {0} doesNot exists! ", titleName);
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Title_NotFound", $"Job Title {titleName} doesNot exists!");
            }
            Logger.LogDebug("Exiting");
            return response;
        }

        public async Task<ServiceResponse<bool>> EditTitle(TitlePost title, Guid titleid)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            response.Result = false;
            // Filtering by tenant as well as id means an id from another tenant yields the
            // NotFound path below.
            MelriTro.DAL.Title titleobj = await titleDal.GetSingle(x => x.TitleId == titleid && x.TenantId == finxContext.TenantId);
            if (titleobj!=null)
            {
                string newName = title.Name.Trim();
                // The title being edited is excluded, so renaming a title to its own name, or only
                // changing its surrounding spaces, is not reported as a duplicate.
                if (await titleDal.Get(x => x.TenantId == finxContext.TenantId && x.TitleId != titleid && x.Name == newName).AnyAsync())
                {
                    Logger.LogDebug("Title name {0} already exists", title.Name);
                    response.ResponseStatus = ResponseStatus.Duplicate;
                    response.AddError("Title_Name_Duplicate", $"Job Title Name {title.Name} already exists");
                    Logger.LogDebug("Exiting");
                    return response;
                }
                // The old values are serialized before Name changes, because titleobj is changed
                // in place and would otherwise already hold the new name.
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                {
                    oldValues = GetAuditTitleValues(titleobj);
                }
                titleobj.Name = title.Name.Trim();
                await titleDal.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = GetAuditTitleValues(titleobj);
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.JobTitle, Guid.Empty, oldValues, newValues, "", EnumActivity.Update);
                }
                response.ResponseStatus = ResponseStatus.Success;
                Logger.LogDebug("The jobtitle edited successfully,New Name : {0} ", titleobj.Name);
                response.Result = true;
                Logger.LogDebug("Exiting");
                return response;
            }
            Logger.LogDebug("Job Title with name doesn't exists");
            response.ResponseStatus = ResponseStatus.NotFound;
            response.AddError("Title_NotFound", $"Job Title {title.Name} doesNot exists!");
            Logger.LogDebug("Exiting");
            return response;


        }

        public async Task<ServiceResponse<bool>> DeleteMultipleTitles(Guid[] titleids)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            // The count check makes the delete all-or-nothing: for 3 ids where one is unknown or
            // in another tenant, 2 rows come back, 2 ≠ 3, and nothing is deleted. Repeated ids
            // count twice in titleids, so {a, a} finds 1 row and is rejected. An empty array finds
            // 0 rows, and 0 equals 0, so it takes the success path.
            List<MelriTro.DAL.Title> title_Dal = await titleDal.Get(x => titleids.Contains(x.TitleId) && x.TenantId == finxContext.TenantId).ToListAsync();
            if (title_Dal != null && title_Dal.Count.Equals(titleids.Count()))
            {
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                {
                    // Names are captured before DeleteRange, while the entities still hold their
                    // values.
                    oldValues = GetAuditTitleValues(title_Dal);
                }
                titleDal.DeleteRange(title_Dal);
                await titleDal.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.JobTitle, Guid.Empty, oldValues, "", "", EnumActivity.Delete);
                }
                response.Result = true;
                response.ResponseStatus = ResponseStatus.Success;
                Logger.LogDebug("The selected jobtitles are deleted successfully");
            }
            else
            {
                // Any mismatch between ids asked for and rows found ends here with status
                // TitleInUse and error code Title_NotFound.
                response.ResponseStatus = ResponseStatus.TitleInUse;
                response.AddError("Title_NotFound", $"One or More Job Title Doesnot exists");
                Logger.LogDebug("Either Job Title(s) not found or Job Title(s) to delete did not match Job Title(s) in Database");
            }
            Logger.LogDebug("Exiting");
            return response;
        }

        public ServiceResponse<IQueryable<Title_Model>> GetJobTitles()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<Title_Model>> response = new ServiceResponse<IQueryable<Title_Model>>();
            // Result is an unexecuted query, so the projection to Title_Model runs in the database
            // only when the caller enumerates it. The caller can still add filtering or paging,
            // but the underlying context must still be usable at that time.
            response.Result = titleDal.Get(x => x.TenantId == finxContext.TenantId).Select(x => new Title_Model() { TitleId = x.TitleId, Name = x.Name, TenantId = x.TenantId }).AsQueryable();
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("GetJobTitles method Completed, jobtitles fetched successfully.");
            Logger.LogDebug("Exiting");
            return response;
        }
        private string GetAuditTitleValues(MelriTro.DAL.Title Title_Dal)
        {
            // Only Name is written, giving JSON such as {"Name":"Manager"}.
            var Json = new { Name = Title_Dal.Name };
            return JsonConvert.SerializeObject(Json);

        }private string GetAuditTitleValues(List<MelriTro.DAL.Title> Title_Dal)
        {
            // The list form writes a JSON array with one {"Name":…} object per title, in list
            // order, so one audit entry covers a whole bulk delete.
            var Json = Title_Dal.Select(title => new { Name = title.Name });
            return JsonConvert.SerializeObject(Json);

        }
    }
}

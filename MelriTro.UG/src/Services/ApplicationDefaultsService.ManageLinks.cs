using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System.Linq;
using System.Data.Entity;
using System.Threading.Tasks;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Function to return Mange Links
        /// </summary>
        /// <returns>returns ManageLinks collection</returns>
        public async System.Threading.Tasks.Task<ServiceResponse<List<ManageLinks>>> AdminManageLinks()
        {
            ServiceResponse<List<ManageLinks>> response = new ServiceResponse<List<ManageLinks>>();
            // The row must match the current tenant, tenant scope, the Foundation resource type,
            // the InfraServicesConfiguration category and the key "AdminManageLinks".
            // SingleOrDefaultAsync gives null when no row matches and throws when more than one
            // matches.
            ApplicationDefaults AppDefaultsManageLinks = await applicationDefaultDal
            .Get(x => x.TenantId == finxContext.TenantId && x.Scope == (byte)EnumScope.Tenant && x.ResourceType == (byte)EnumResourceType.Foundation && x.KeyCategory == (byte)ApplicationDefaultCategory.InfraServicesConfiguration && x.Key == "AdminManageLinks")
            .SingleOrDefaultAsync();
            if (AppDefaultsManageLinks != null)
            {
                // The edits below change only this in-memory list and are never stored, so the
                // live values are worked out again on every call.
                List<ManageLinks> manageLinks = JsonConvert.DeserializeObject<List<ManageLinks>>(AppDefaultsManageLinks.KeyValue);
                TenantLicConfiguration tenantLicenseConfiguration = await tenantLicConfigurationRepository.GetTenantConfigurationWithTenantData(x => x.TenantId == finxContext.TenantId);
                if (tenantLicenseConfiguration != null)
                {
                    // ToString on the cast enum yields the member name; if the stored number has
                    // no matching member, it yields the number as text.
                    OnPremiseMaskMode licenseMode = (OnPremiseMaskMode)tenantLicenseConfiguration.OnPremiseMode;
                    ManageLinks LicenseLink = manageLinks.SingleOrDefault(x => x.LinkCodeName == "LicenseMode");
                    LicenseLink.Value = licenseMode.ToString();

                }
                // The predicate filters only on the Worker resource type, and the first such row's
                // Version string is copied into the WorkerVersion entry.
                InfraServiceDetails workerInfraDetails = infraServiceRepository.Get(x => x.ResourceType == (byte)EnumResourceType.Worker).FirstOrDefault();
                if (workerInfraDetails != null)
                {
                    ManageLinks WorkerVersionelink = manageLinks.SingleOrDefault(x => x.LinkCodeName == "WorkerVersion");
                    WorkerVersionelink.Value = workerInfraDetails.Version;
                }
                InfraServiceDetails Foundationdetails = infraServiceRepository.Get(x => x.ResourceType == (byte)EnumResourceType.Foundation).FirstOrDefault();
                if (Foundationdetails != null)
                {
                    ManageLinks Foundationversionlink = manageLinks.SingleOrDefault(x => x.LinkCodeName == "FoundationVersion");
                    Foundationversionlink.Value = Foundationdetails.Version;
                }
                string Copyright = AssemblyInfo.Copyright;
                if (!string.IsNullOrEmpty(Copyright))
                {
                    ManageLinks CopyRightNode = manageLinks.SingleOrDefault(x => x.LinkCodeName == "CopyRight");
                    CopyRightNode.Value = Copyright;
                }
                response.Result = manageLinks;
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
            }
            return response;
        }

        /// <summary>
        /// The function is used to update the manage links
        /// </summary>
        /// <returns>updated ManageLinks is returned</returns>
        public async System.Threading.Tasks.Task<ServiceResponse<ManageLinks>> UpdateManageLinks(ManageLinks updateLinks)
        {
            ServiceResponse<ManageLinks> response = new ServiceResponse<ManageLinks>();
            // This uses the same filter as AdminManageLinks but the key "ManageLinks", so edits
            // here go to a different row from the one AdminManageLinks reads.
            ApplicationDefaults AppDefaultsManageLinks = await applicationDefaultDal
            .Get(x => x.TenantId == finxContext.TenantId && x.Scope == (byte)EnumScope.Tenant && x.ResourceType == (byte)EnumResourceType.Foundation && x.KeyCategory == (byte)ApplicationDefaultCategory.InfraServicesConfiguration && x.Key == "ManageLinks")
            .SingleOrDefaultAsync();
            if (AppDefaultsManageLinks != null)
            {
                List<ManageLinks> manageLinks = JsonConvert.DeserializeObject<List<ManageLinks>>(AppDefaultsManageLinks.KeyValue);
                ManageLinks link = manageLinks.SingleOrDefault(x => x.LinkCodeName == updateLinks.LinkCodeName);
                // The entry is found by LinkCodeName. For any entry other than WorkerVersion, the
                // request's IsEditable picks what changes: true copies Value and LinkName, false
                // copies only IsVisible. For example, a request with IsEditable false and
                // IsVisible false hides the link but keeps its text.
                if (link != null && link.LinkCodeName != "WorkerVersion")
                {
                    if (updateLinks.IsEditable)
                    {

                        link.Value = updateLinks.Value;
                        link.LinkName = updateLinks.LinkName;
                    }
                    if (!updateLinks.IsEditable)
                        link.IsVisible = updateLinks.IsVisible;
                }

                if (link != null && link.LinkCodeName == "WorkerVersion")
                {
                    ManageLinks foundationVersion = manageLinks.SingleOrDefault(x => x.LinkCodeName == "FoundationVersion");
                    ManageLinks licenseMode = manageLinks.SingleOrDefault(x => x.LinkCodeName == "LicenseMode");
                    ManageLinks copyRight = manageLinks.SingleOrDefault(x => x.LinkCodeName == "CopyRight");
                    link.IsVisible = updateLinks.IsVisible;
                    foundationVersion.IsVisible = updateLinks.IsVisible;
                    licenseMode.IsVisible = updateLinks.IsVisible;
                    copyRight.IsVisible = updateLinks.IsVisible;

                }
                // The whole list is serialized back even when no entry matched. The row still gets
                // a new ModifiedBy and ModifiedDate, and the response is Success with a null
                // Result.
                string UpdatedLinks = JsonConvert.SerializeObject(manageLinks);
                AppDefaultsManageLinks.KeyValue = UpdatedLinks;
                AppDefaultsManageLinks.ModifiedBy = finxContext.LoggedInUserId;
                AppDefaultsManageLinks.ModifiedDate = DateTime.UtcNow;
                // The change is saved through the same data-access object that loaded the row.
                await applicationDefaultDal.SaveChangesAsync();
                response.Result = link;
                response.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
            }
            return response;
        }
    }
}

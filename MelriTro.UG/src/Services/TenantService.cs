/*
 * Creates the installation's tenant and seeds it from JSON resource files, or reports whether a
 * tenant already exists. CreateTenantAsync refuses to run once any tenant row exists, validates
 * the requested language, then builds an in-memory table of email templates from every file named
 * in the SupportedMailLanguage system setting. It loads the language's default tenant settings
 * from a second resource file, overlays the administrator details from the caller, and hands both
 * to the tenant repository. When the repository returns a non-empty id, it looks up the new
 * administrator through the user service and activates licenses for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using MelriTro;
using MelriTro.DAL;
using MelriTro.DAL.Entities.FR;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.Services
{
    public class TenantService : ITenantService
    {
        private readonly ILogger<TenantService> Logger;
        public readonly ITenantRepository tenantRepository = null;
        private readonly FinxContext finxContext = null;
        ISystemConfigurationRepository systemConfigurationRepository;
        IUserService userService;
        ILicenseService licenseService;
        public TenantService(ITenantRepository tenantRepository, FinxContext finxContext, ILogger<TenantService> Logger, ISystemConfigurationRepository systemConfigurationRepository, IUserService userService, ILicenseService licenseService)
        {
            this.tenantRepository = tenantRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.systemConfigurationRepository = systemConfigurationRepository;
            this.userService = userService;
            this.licenseService = licenseService;
        }

        /// <summary>
        /// Both branches report Sucess; Result alone tells whether at least one tenant row exists,
        /// and an empty tenant table gives false.
        /// </summary>
        public ServiceResponse<bool> CheckTenantExist()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            var isTenant = tenantRepository.Get(x => true).FirstOrDefault();
            if (isTenant != null)
            {
                response.ResponseStatus = ResponseStatus.Sucess;
                response.Result = true;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.Sucess;
                response.Result = false;
            }
            Logger.LogDebug("Exiting");
            return response;

        }


        public async Task<ServiceResponse<System.Guid>> CreateTenantAsync(CreateTenantParam TenantParam)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<Guid> response = new ServiceResponse<Guid>();
            // Any existing tenant blocks creation, so this path only proceeds against an empty
            // tenant table; a count of 1 or more returns BadRequest.
            var isTenantExist = tenantRepository.Get(x => true).Count();
            if (isTenantExist > 0)
            {
                Logger.LogError("Tenant Already Exist");
                response.AddError("Tenant_Already_Exist", "Tenant_Already_Exist").ResponseStatus = ResponseStatus.BadRequest;
                Logger.LogDebug("Exiting");
                return response;
            }
            // Only the four enum values de, en, es and fr pass; the enum name also becomes the
            // resource file name read further down, for example en leads to bin\Resources\en.json.
            if ((TenantParam.Language != EnumLanguage.de && TenantParam.Language != EnumLanguage.en && TenantParam.Language != EnumLanguage.es && TenantParam.Language != EnumLanguage.fr))
            {
                Logger.LogError("Inavlid Language Id");
                response.AddError("Invalid_Language_Id", "Invalid_Language_Id").ResponseStatus = ResponseStatus.Error;
                Logger.LogDebug("Exiting");
                return response;
            }
            // Resource files are resolved relative to the application base directory, under a
            // bin\Resources subfolder.
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // The tenant id is generated up front because it is stamped on every template row and
            // on the tenant parameters, so both refer to the same tenant.
            System.Guid TenantId = System.Guid.NewGuid();
            // Template rows are filled by column name below, so renaming or dropping a column here
            // makes populating the row throw.
            DataTable MasterEmailTemplateConfigdt = new DataTable();
            MasterEmailTemplateConfigdt.Columns.Add("TemplateId", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("Name", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("CodeName", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("Value", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("LanguageID", typeof(short));
            MasterEmailTemplateConfigdt.Columns.Add("Subject", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("Description", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("AppType", typeof(short));
            MasterEmailTemplateConfigdt.Columns.Add("TenantId", typeof(string));
            MasterEmailTemplateConfigdt.Columns.Add("CanDelete", typeof(bool));
            MasterEmailTemplateConfigdt.Columns.Add("IsActive", typeof(bool));
            MasterEmailTemplateConfigdt.Columns.Add("IsDeleted", typeof(bool));
            // The SupportedMailLanguage setting holds a JSON array of SupportedMailLanguageFile
            // entries; each FileName names a template file without its .json extension.
            var Configuration = await systemConfigurationRepository.GetSingle(x => x.ConfigKey == SharedInfra.Constant.SystemConfigurationkeys.SupportedMailLanguage);
            var SupoortedJson = Configuration.ConfigValue;
            List<SupportedMailLanguageFile> supportedMailLanguageFiles = JsonConvert.DeserializeObject<List<SupportedMailLanguageFile>>(SupoortedJson);
            foreach (var MailFile in supportedMailLanguageFiles)
            {
                Logger.LogDebug("Reading Email templateJson: " + MailFile.FileName.ToString());
                string Filepath = Path.Combine(directory, @"bin\Resources\" + MailFile.FileName + ".json");
                // One missing template file aborts creation with status Failed before the
                // repository is called, so templates already read into the table are discarded.
                if (!File.Exists(Filepath))
                {
                    Logger.LogError("Creation of Tenant failed due to invalid path");
                    response.AddError("Invalid_Language_File", "Invalid_Language_File").ResponseStatus = ResponseStatus.Failed;
                    Logger.LogDebug("Exiting");
                    return response;
                }
                using (StreamReader r = new StreamReader(Filepath))
                {
                    String jsonString = r.ReadToEnd();
                    // A blank file contributes no rows and is not treated as an error; non-blank
                    // content must deserialize to a list of MasterEmailTemplateConfig.
                    if (!String.IsNullOrWhiteSpace(jsonString))
                    {
                        List<MasterEmailTemplateConfig> TemplateList = JsonConvert.DeserializeObject<List<MasterEmailTemplateConfig>>(jsonString);
                        foreach (var item in TemplateList)
                        {
                            DataRow dr = MasterEmailTemplateConfigdt.NewRow();
                            // Every row gets a fresh TemplateId, so two files with 3 and 4
                            // templates give 7 rows with 7 distinct ids, all carrying the same
                            // TenantId.
                            dr["TemplateId"] = System.Guid.NewGuid().ToString();
                            dr["Name"] = item.Name;
                            dr["CodeName"] = item.CodeName;
                            dr["Value"] = item.Value;
                            dr["LanguageId"] = item.LanguageId;
                            dr["Subject"] = item.Subject;
                            dr["Description"] = item.Description;
                            dr["AppType"] = item.AppType;
                            dr["TenantId"] = TenantId.ToString();
                            dr["CanDelete"] = item.CanDelete;
                            dr["IsActive"] = item.IsActive;
                            dr["IsDeleted"] = item.IsDeleted;
                            MasterEmailTemplateConfigdt.Rows.Add(dr);
                        }
                    }
                }
            }
            // This second file holds the default CreateTenantParam values for the chosen language;
            // if it is absent the call also returns Failed.
            string path = Path.Combine(directory, @"bin\Resources\" + TenantParam.Language.ToString() + ".json");
            if (!File.Exists(path))
            {
                Logger.LogError("Creation of Tenant failed");
                response.AddError("Invalid_Language_File", "Invalid_Language_File").ResponseStatus = ResponseStatus.Failed;
                Logger.LogDebug("Exiting");
                return response;
            }
            CreateTenantParam param;
            using (StreamReader r = new StreamReader(path))
            {
                String jsonString = r.ReadToEnd();
                param = JsonConvert.DeserializeObject<CreateTenantParam>(jsonString);
                // Values read from the file are kept except those overwritten below; the app pool
                // user name is taken from the Windows identity the process runs under.
                param.AppPoolUserUserName = WindowsIdentity.GetCurrent().Name;
                param.SystemAdminEmail = TenantParam.SystemAdminEmail;
                param.SystemAdminFirstName = TenantParam.SystemAdminFirstName;
                param.SystemAdminLastName = TenantParam.SystemAdminLastName;
                param.SystemAdminUserName = TenantParam.SystemAdminUserName;
                param.SystemAdminDisplayName = TenantParam.SystemAdminDisplayName;
                param.Language = TenantParam.Language;
                param.LoggedinUser = TenantParam.LoggedinUser;
                param.TenantId = TenantId;
                // Null or empty identity provider values become empty strings, so these three
                // fields are never null in the parameters passed on.
                param.IdpUrl = string.IsNullOrEmpty(TenantParam.IdpUrl) ? string.Empty : TenantParam.IdpUrl;
                param.IdpIssuerId = string.IsNullOrEmpty(TenantParam.IdpIssuerId) ? string.Empty : TenantParam.IdpIssuerId;
                param.IdpTenantId = string.IsNullOrEmpty(TenantParam.IdpTenantId) ? string.Empty : TenantParam.IdpTenantId;
                param.Cert = TenantParam.Cert;
            }
            var TenantParameter = UGMap.mapper.Map<CreateTenantParam, CreateTenantParamDal>(param);
            // LanguageId is set explicitly from the enum's integer value after mapping.
            TenantParameter.LanguageId = (int)param.Language;
            // The repository receives both the template table and the parameters; an empty Guid
            // from it is treated as failure and yields status Error with no error entry added.
            Guid CreatedTeamspaceGuid = await this.tenantRepository.CreateTenantAsync(MasterEmailTemplateConfigdt, TenantParameter);
            if (!CreatedTeamspaceGuid.Equals(Guid.Empty))
            {
                Logger.LogDebug("Tenant and Admin app created successfully");
                // The administrator is looked up by the user name the caller supplied; its UserId
                // serves both as license admin in the model and as the acting user for activation.
                var user = await userService.GetByName(TenantParam.SystemAdminUserName);
                ActivationFulfillmentModel model = new ActivationFulfillmentModel()
                {
                    ActivationCode = TenantParam.ActivationCode,
                    LicenseAdminId = user.Result.UserId,
                    Description = TenantParam.Description
                };
                var activated = await licenseService.ActivateLicenses(model, user.Result.UserId, TenantId);
                // The activation outcome is only logged; the response is Created with the new
                // tenant id whether or not activation succeeded.
                if (activated.Result)
                {
                    Logger.LogDebug("License activated SucessFully");
                }
                else
                {
                    Logger.LogDebug("License not activated");
                }
                response.ResponseStatus = ResponseStatus.Created;
                response.Result = CreatedTeamspaceGuid;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.Error;
            }
            Logger.LogDebug("Exiting");
            return response;
        }
    }
}

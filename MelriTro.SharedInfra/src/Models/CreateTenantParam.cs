/*
 * Carries the input for creating a tenant. It holds the first system administrator, default
 * department and job title names, names and descriptions for the tenant admin and reference data
 * apps, the reference data library and five user groups, SAML identity provider settings, and
 * display names for help and product links. Only ActivationCode has a validation attribute, so
 * every other member is optional when the model is validated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class CreateTenantParam
    {
        public Guid TenantId { get; set; }

        public string AppPoolUserUserName { get; set; }

        public string SystemAdminFirstName { get; set; }

        public string SystemAdminLastName { get; set; }

        public string SystemAdminUserName { get; set; }

        public string SystemAdminEmail { get; set; }

        public string SystemAdminDisplayName { get; set; }

        /// <summary>
        /// The Dept_ and Title_ members hold names only; no ids are carried with them.
        /// </summary>
        public string Dept_HumanResource { get; set; }

        public string Dept_Administration { get; set; }

        public string Dept_FinanceAndLegal { get; set; }

        public string Dept_BusinessAnalyst { get; set; }

        public string Title_MarketingManager { get; set; }

        public string Title_Projectmanager { get; set; }

        public string Title_WebDeveloper { get; set; }

        public string Title_Assistant { get; set; }

        public string TenantAdminAppName { get; set; }

        public string TenantAdminAppDiscription { get; set; }

        public EnumLanguage Language { get; set; }

        /// <summary>
        /// LoggedinUser is a plain string, and no format is enforced on it here.
        /// </summary>
        public string LoggedinUser { get; set; }


        /// <summary>
        /// These are names and descriptions for the reference data app and library, supplied apart
        /// from the tenant admin app members above.
        /// </summary>
        public string ReferenceDataAppName { get; set; }
        public string ReferenceDataAppDescription { get; set; }
        public string ReferenceDataLibName { get; set; }
        public string ReferenceDataLibDesc { get; set; }

        /// <summary>
        /// Each group comes as a name and description pair.
        /// </summary>
        public string DeveloperGrpName { get; set; }
        public string DeveloperGrpDesc { get; set; }
        public string ReviewerGrpName { get; set; }
        public string ReviewerGrpDesc { get; set; }
        public string RunnerGrpName { get; set; }
        public string RunnerGrpDesc { get; set; }

        public string DataReviewerGrpName { get; set; }
        public string DataReviewerGrpDesc { get; set; }

        public string SolutionAuthorGrpName { get; set; }
        public string SolutionAuthorGrpDesc { get; set; }
        /// <summary>
        /// Actviate code to save into Database which is required to create tenant
        /// </summary>
        [Required]
        public string ActivationCode { get; set; }

        /// <summary>
        /// Description has no validation attribute, so null is accepted.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// SAML related configuration
        /// </summary>
        public string IdpUrl { get; set; }

        /// <summary>
        /// SAML related configuration
        /// </summary>
        public string IdpTenantId { get; set; }

        /// <summary>
        /// SAML related configuration
        /// </summary>
        public string IdpIssuerId { get; set; }

        /// <summary>
        /// SAML related configuration
        /// </summary>
        public byte[] Cert { get; set; }

     

        /// <summary>
        /// The eight link members hold display names only; this model carries no link values.
        /// </summary>
        public string HelpLinkName { get; set; }
        public string SupportLinkName { get; set; }
        public string PrivacyLinkName { get; set; }
        public string EULALinkName { get; set; }
        public string CommunityLinkName { get; set; }
        public string LicenseModeLinkName { get; set; }
        public string FoundationVersionLinkName { get; set; }
        public string WorkerVersionLinkName { get; set; }
    }
}

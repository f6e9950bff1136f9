/*
 * Carries the inputs for creating a tenant as one object of get/set properties with no logic or
 * validation. It holds an id, admin user details, department and title names, application, library
 * and group names with descriptions, language, identity provider settings with certificate bytes,
 * and link names. Callers fill it and pass it on, and nothing here checks which fields are set.
 */
using System;

namespace MelriTro.DAL
{
    public class CreateTenantParamDal
    {
        /// <summary>
        /// Left unset, this is Guid.Empty, which nothing here rejects.
        /// </summary>
        public Guid TenantId { get; set; }
        public string AppPoolUserUserName { get; set; }
        public string SystemAdminFirstName { get; set; }
        public string SystemAdminLastName { get; set; }
        public string SystemAdminUserName { get; set; }
        public string SystemAdminEmail { get; set; }
        public string SystemAdminDisplayName { get; set; }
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
        public string Language { get; set; }
        /// <summary>
        /// Language and LanguageId are separate values that nothing here keeps consistent, and an
        /// unset LanguageId is 0.
        /// </summary>
        public int LanguageId { get; set; }
        public string LoggedinUser { get; set; }
        public string ReferenceDataAppName { get; set; }
        public string ReferenceDataAppDescription { get; set; }
        public string ReferenceDataLibName { get; set; }
        public string ReferenceDataLibDesc { get; set; }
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
        public string IdpUrl { get; set; }
        public string IdpTenantId { get; set; }
        public string IdpIssuerId { get; set; }
        /// <summary>
        /// Holds the array reference rather than a copy, so later changes to the caller's array
        /// show through here; unset, it is null.
        /// </summary>
        public byte[] Cert { get; set; }

        /// <summary>
        /// Unset string properties such as these link names stay null rather than empty.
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

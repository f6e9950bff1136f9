/*
 * Gives, for one site, the names of its transaction and query role definitions. Each name is read
 * once in the constructor by GetRoleDefinationNameFromSiteURl, which gets the site URL and a
 * delegate that reads the matching resource string.
 */
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>The site's names of the transaction role definitions (those CreateTxShuttleRoleDefinitions makes), one field each.</summary>
    public sealed class TransactionRoleDefinitionName
    {
        public string Developers, Reviewers, DataReviewers, Runners, SystemWebServiceDeveloper, AccessDevelopers;

        /// <summary>
        /// Makes six calls, one per field. Each call passes the resource getter as a delegate, so
        /// the called method decides whether and when that resource is read.
        /// </summary>
        public TransactionRoleDefinitionName(string pstrSiteURL)
        {
            Developers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Developers);
            Reviewers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Reviewers);
            DataReviewers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_DataReviewers);
            Runners = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_Runners);
            SystemWebServiceDeveloper = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_SystemWebServiceDeveloper);
            AccessDevelopers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_AccessDevelopers);
        }
    }

    /// <summary>The site's names of the query role definitions (those CreateQueryShuttleRoleDefinitions makes), one field each.</summary>
    public sealed class QueryRoleDefinitionName
    {
        public string QueryDevelopers, QueryReviewers, QueryRunners;

        /// <summary>
        /// Follows the same pattern as the transaction class with three calls. The fields are
        /// public and writable, so a caller can change them after construction.
        /// </summary>
        public QueryRoleDefinitionName(string pstrSiteURL)
        {
            QueryDevelopers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryDevelopers);
            QueryReviewers = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryReviewers);
            QueryRunners = SPCommonFunctions.GetRoleDefinationNameFromSiteURl(pstrSiteURL, () => Resources.Talberen_Common.RoleDefinationName_QueryRunners);
        }
    }
}

/*
 * Gives the role names used for permission checks. Most values carry a product label (TRANSACTION,
 * QUERY or CENTRAL) that the constant name leaves out or replaces. The exceptions are Data
 * Reviewer and the two System roles. Role checks must use these exact values.
 */
using System.Security.Policy;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct RoleName
	{
		/// <summary>
		/// The four TRANSACTION roles have generic constant names. Their values, such as
		/// "TRANSACTION Developer", include the product label.
		/// </summary>
		public const string Developers = "TRANSACTION Developer";
		public const string ShuttleReviewers = "TRANSACTION Reviewer";
		public const string DataReviewers = "Data Reviewer";
		public const string Runners = "TRANSACTION Runner";

		//Query features
		public const string QueryDevelopers = "QUERY Developer";
		public const string QueryReviewers = "QUERY Reviewer";
		public const string QueryRunners = "QUERY Runner";

        //CENTRAL features
        public const string RALNEDORSiteAdministrators = "CENTRAL Site Administrator";
        public const string RALNEDORLicenseAdministrators = "CENTRAL License Administrator";
        public const string RALNEDORReportsViewers = "CENTRAL Reports Viewer";
        /// <summary>
        /// These two System roles have no product prefix in their values.
        /// </summary>
        public const string SystemWebServiceDeveloper = "System Web Service Developer";
        public const string SystemPostDesigner = "System Post Designer";
		/// <summary>
		/// AccessDevelopers sits apart from the other TRANSACTION roles, and its value is plural.
		/// </summary>
		public const string AccessDevelopers = "TRANSACTION Access Developers";
	}
}

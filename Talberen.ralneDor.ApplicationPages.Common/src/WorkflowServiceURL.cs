/*
 * Server-relative path of the workflow web service, starting with a slash.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct WorkflowServiceURL
	{
		public const string WFService = "/_vti_bin/wfservices.asmx";
	}
}

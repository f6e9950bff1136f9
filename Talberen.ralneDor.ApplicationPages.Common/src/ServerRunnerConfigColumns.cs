/*
 * Upper-case column names for the server runner configuration. They cover the runner URL, the
 * user, the posting options, and the SQL shuttle IP and port.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct ServerRunnerConfigColumns
	{
		public const string SERVERRUNNERURL = "SERVERRUNNERURL";
		public const string USERNAME = "USERNAME";
		public const string AUTOPOST = "AUTOPOST";
		public const string SYSTEMPOST = "SYSTEMPOST";
		public const string REVIEWERORCREATOR = "REVIEWERORCREATOR";

		public const string SQLSHUTTLEIP = "SQLSHUTTLEIP";
		public const string SQLSHUTTLEPORT = "SQLSHUTTLEPORT";
	}
}

/*
 * QUERY result destination names. SharePointList is the one value that contains a space.
 */
using System.Collections.Generic;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QueryDestinationType
	{
		public const string Excel = "Excel";
		public const string Access = "Access";
		public const string XML = "XML";
		public const string Text = "Text";
		public const string SQL = "SQL";
		public const string SharePointList = "SharePoint List";
	}
}

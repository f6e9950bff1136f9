/*
 * Column names for user defaults: type, parent library title and id, and URL.
 */
using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct UserDefaultsColumns
	{
		public const string Type = "Type";
		public const string ParentLibTitle = "ParentLibTitle";
		public const string ParentLibId = "ParentLibId";
		public const string Url = "Url";
	}
}

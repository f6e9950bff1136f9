/*
 * QUERY system usage levels, with Not Defined as the one multi-word value.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct Qs_SystemUsageLevel
	{
		public const string NotDefined = "Not Defined";
		public const string Low = "Low";
		public const string Medium = "Medium";
		public const string High = "High";
	}
}

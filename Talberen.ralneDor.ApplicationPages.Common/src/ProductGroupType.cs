/*
 * Product group names. Their casing and text differ from the ProductType values.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct ProductGroupType
	{
		public const string TransactionShuttle = "transactionSHUTTLE";
		public const string QueryShuttle = "querySHUTTLE";
		public const string Both = "Both";
	}
}

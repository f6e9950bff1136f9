/*
 * Byte values Windows 1 and AzureId 2, with no member for 0.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnumAuthType : byte
	{
		Windows=1,
		AzureId
	}
}

/*
 * Protection levels numbered 0 to 3, each value set explicitly.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnumSNCQOP
	{
		Authentication = 0,
		Integrity = 1,
		Encryption = 2,
		MaximumSecuritySettingsAvailable = 3
	}
}

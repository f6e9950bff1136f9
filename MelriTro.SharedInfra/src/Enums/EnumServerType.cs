/*
 * NonProduction is 0 and Production 1, with Windows set apart at 99.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnumServerType
	{
		NonProduction,
		Production,
		Windows=99
	}
}

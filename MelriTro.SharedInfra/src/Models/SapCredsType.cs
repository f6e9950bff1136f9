/*
 * Declares the two credential kinds, valued 0 and 1 in declaration order.
 */
namespace MelriTro.SharedInfra.Models
{
	public enum SapCredsType
	{
		SapServerCreds,

		WindowsCreds
	}
}

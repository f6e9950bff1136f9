/*
 * Encrypt is 0 and so the default, while Decrypt is 1.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EncryptionOperation
	{
		Encrypt,
		Decrypt
	}
}

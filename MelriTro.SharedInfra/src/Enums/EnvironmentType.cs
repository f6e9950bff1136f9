/*
 * Byte values 1 to 7, with no 0 member.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnvironmentType : byte
	{
		Production=1,
		Development =2,
		QA =3,
		Staging =4,
		SANDBOX = 5,
		BASE_SANDBOX = 6,
		POC = 7
	}
}

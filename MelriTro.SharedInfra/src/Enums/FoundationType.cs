/*
 * Byte values 1 to 4, with no member for 0.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum FoundationType : byte
	{
		Enterprise = 1,
		Workgroup =2,
		FOUNDATION = 3,
		RELEASE = 4
	}
}

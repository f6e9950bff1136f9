/*
 * Ten response codes, numbered 0 to 9 in declaration order.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum APIResponse
	{
		Present,
		AlreadyPresent,
		Deleted,
		Added,
		Invalid,
		NotDeleted,
		Newly_Added,
		Exists,
		Not_Exists,
		Not_Exists_In_Group
	}
}

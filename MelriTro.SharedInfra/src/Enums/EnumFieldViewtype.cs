/*
 * Lower-case names sync 0, displayContent 1 and displayTask 2, which ToString returns with exactly
 * these spellings.
 */
namespace MelriTro.SharedInfra.Enums
{
	public enum EnumFieldViewtype
	{
		sync,
		displayContent,
		displayTask,
	}
}

/*
 * The two workflow actions, each value equal to its name.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct RemoveRestoreWF
	{
		public const string Remove = "Remove";
		public const string Restore = "Restore";
	}
}

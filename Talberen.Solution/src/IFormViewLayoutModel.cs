/*
 * Describes a GUID-identified form view layout that exposes one read-only name.
 */
namespace Talberen.Solution
{
	public interface IFormViewLayoutModel : IGuidIdentifiable
	{
		string InfoPathName { get; } 
	}
}

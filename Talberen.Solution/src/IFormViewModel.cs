/*
 * Describes a named, GUID-identified form view with a default layout and a layout list.
 */
namespace Talberen.Solution
{
	public interface IFormViewModel : IGuidIdentifiable
	{
		string GetName();
        IFormViewLayoutModel GetDefaultLayout();
        IFormViewLayoutModel[] GetLayouts();
	}
}

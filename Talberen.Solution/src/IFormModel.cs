/*
 * Looks up a form's views by GUID or by name, or returns the default view or all views.
 */
using System;

namespace Talberen.Solution
{
	public interface IFormModel
	{
		IFormViewModel GetFormViewById(System.Guid theFormViewId);
		IFormViewModel GetFormViewByName(string theName);
		IFormViewModel GetDefaultFormView();
		IFormViewModel[] GetViews();
	}
}

/*
 * Validates a form given as an XML string.
 */
using MelriTro.WF.Models;

namespace MelriTro.WF.Interfaces
{
	public interface IFormValidator
	{
		FormValidatorResult ValidateForm(string theXml);
	}
}

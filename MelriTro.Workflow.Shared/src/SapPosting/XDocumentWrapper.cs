/*
 * Reads text from a direct child of one XML element, giving an empty string when the child is
 * missing or has child elements of its own.
 */
using System.Xml.Linq;

namespace MelriTro.Workflow.Shared.SapPosting
{
	public class XDocumentWrapper
	{
		private readonly XElement _containerElement;

		public XDocumentWrapper(XElement containerElement)
		{
			this._containerElement = containerElement;
		}

		public string GetElementValue(string elementName)
		{
			string retVal = string.Empty;

			XElement objElement = _containerElement.Element(elementName);

			if (objElement != null)
			{
				
				if (!objElement.HasElements)
				{
					retVal = objElement.Value;
				}
			}

			return retVal;
		}
	}
}

/*
 * Describes a GUID-identified name template with an editable name, template text and seed value.
 */
using System.Xml.XPath;
using MelriTro;

namespace Talberen.Solution
{
    public interface INameTemplate : IGuidIdentifiable
	{
        string Name { get; set; }
		string Template { get; set; }
		string SeedValue { get; set; }
	}
}

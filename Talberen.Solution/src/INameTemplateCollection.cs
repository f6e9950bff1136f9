/*
 * Describes an indexed collection of name templates. It can add an existing template or build one
 * from a name, template and seed, remove one by name, look one up by GUID or by name, and report
 * its count.
 */
using System;
using System.Xml.XPath;

namespace Talberen.Solution
{
	public interface INameTemplateCollection
	{
        INameTemplate this[int i] { get; }

        void AddNameTemplate(INameTemplate NameTemplate);
        INameTemplate AddNameTemplate(string Name, string Template, string SeedValue);
        bool RemoveNameTemplate(string Name);
        INameTemplate GetNameTemplateByGuid(System.Guid guid);
		INameTemplate GetNameTemplateByName(string Name);

        int GetNameTemplateCount();
    }
}

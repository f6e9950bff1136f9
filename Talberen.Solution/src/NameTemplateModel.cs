/*
 * Wraps a name template collection together with an overwrite setting that starts as PublishAll.
 * Adds, deletes and name checks are forwarded to the collection, so its blank-name and duplicate
 * rules apply.
 */
namespace Talberen.Solution
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class NameTemplateModel
    {
        private NameTemplateOverwriteBehavior theOverwriteBehavior;
        public NameTemplateOverwriteBehavior OverwriteBehavior
        {
            get { return theOverwriteBehavior; }
            set { theOverwriteBehavior = value; }
        }
        private NameTemplateCollection _nameTemplates = null;

        public NameTemplateModel()
        {
            _nameTemplates = new NameTemplateCollection();
            theOverwriteBehavior = NameTemplateOverwriteBehavior.PublishAll;
        }

        /// <summary>
        /// Returns the collection's own list, so adding to it directly skips the duplicate check.
        /// </summary>
        public List<NameTemplate> NameTemplates
        {
            get { return _nameTemplates.NameTemplates; }
        }

        /// <summary>
        /// Throws when the name is blank or already used by a template, ignoring case.
        /// </summary>
        public INameTemplate AddNameTemplate(string Name, string Template, string SeedValue)
        {
            INameTemplate nametemplate = _nameTemplates.AddNameTemplate(Name, Template, SeedValue);

            return nametemplate;
        }

        /// <summary>
        /// Returns false when no template has that name.
        /// </summary>
        public bool Delete(string nametemplateName)
        {
            return _nameTemplates.RemoveNameTemplate(nametemplateName);
        }

        public INameTemplate GetNameTemplateByName(string nametemplateName)
        {
            return _nameTemplates.GetNameTemplateByName(nametemplateName);
        }

        public bool IsDuplicateNameTemplate(string nametemplateName, out string theMessage)
        {
            return _nameTemplates.IsDuplicateNameTemplate(nametemplateName, out theMessage);
        }
    }
}

/*
 * Stores name templates in a list and keeps their names non-blank and unique, comparing names
 * case-insensitively with the invariant culture. Both AddNameTemplate overloads pass through
 * IsDuplicateNameTemplate, which also reports the reason as a resource message. Lookups by name or
 * by id return the first match, or null.
 */
namespace Talberen.Solution
{
   using System;
   using System.Collections.Generic;

   using MelriTro.Solution;
   using MelriTro.Solution.Properties;
   using System.Xml.Serialization;

   /// <summary>
   /// Collection for Node Templates 
   /// </summary>
   public class NameTemplateCollection : INameTemplateCollection
   {
       private List<NameTemplate> _nametemplates;

       public NameTemplateCollection()
       {
           NameTemplates = new List<NameTemplate>();
       }

       /// <summary>
       /// Excluded from XML serialization, so the templates are not written or read through this
       /// property.
       /// </summary>
       [XmlIgnore]
       public List<NameTemplate> NameTemplates
       {
           get { return _nametemplates; }
           set { _nametemplates = value; }
       }

       /// <summary>
       /// The index must be in 0..count-1; otherwise List throws ArgumentOutOfRangeException.
       /// </summary>
       public INameTemplate this[int i]
       {
           get { return (NameTemplates[i]); }
       }

       /// <summary>
       /// Only NameTemplate instances can be added; any other INameTemplate implementation fails
       /// the cast. A blank name counts as a duplicate here and throws the same exception, and the
       /// check's message is not passed on.
       /// </summary>
       public void AddNameTemplate(INameTemplate nametemplate)
       {
           string message;
           bool isDuplicate = IsDuplicateNameTemplate(nametemplate.Name, out message);

           if (!isDuplicate)
           {
               NameTemplates.Add((NameTemplate)nametemplate);
           }
           else
           {
               throw new Exception("Unable to add nametemplate. \nError: Duplicate NameTemplate name.");
           }
       }

       public INameTemplate AddNameTemplate(string Name, string Template, string SeedValue)
       {
           NameTemplate nametemplate = new NameTemplate(Name, Template, SeedValue);

           AddNameTemplate(nametemplate);

           return nametemplate;
       }

       /// <summary>
       /// Returns false when the list is empty or no name matches. Because names are compared
       /// case-insensitively, "Invoice" removes a template stored as "INVOICE".
       /// </summary>
       public bool RemoveNameTemplate(string Name)
       {
           bool theResult = false;

           if (NameTemplates.Count > 0)
           {
               NameTemplate nametemplate = (NameTemplate)GetNameTemplateByName(Name);
               if (nametemplate != null)
               {
                   theResult = NameTemplates.Remove(nametemplate);
               }
           }
           return theResult;
       }

       public INameTemplate GetNameTemplateByGuid(Guid guid)
       {
           return _nametemplates.Find((NameTemplate l) => { return l.Id == guid; });
       }

       public INameTemplate GetNameTemplateByName(string Name)
       {
           return _nametemplates.Find((NameTemplate l) => { return string.Compare(l.Name, Name, StringComparison.InvariantCultureIgnoreCase) == 0; });
       }

       public bool IsDuplicateNameTemplate(string nametemplateName, out string theMessage)
       {
           theMessage = null;
           // A null name throws from Trim. A name of only spaces gets the invalid-name message and
           // counts as a duplicate.
           if (string.IsNullOrEmpty(nametemplateName.Trim()))
           {
               theMessage = Resources.InvalidNameTemplateName;
               return true;
           }
           else
           {
               bool isDuplicate = GetNameTemplateByName(nametemplateName) != null;

               if (isDuplicate)
               {
                   theMessage = Resources.DuplicateName;
               }
               return isDuplicate;
           }
       }

       public int GetNameTemplateCount()
       {
           return NameTemplates.Count;
       }
    }
}

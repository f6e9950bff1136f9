/*
 * Describes a view element; FormGroup extends it with a repeating flag, its own binding and a
 * nested Elements list that may hold further groups.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormElement
    {
        public string id { get; set; }
        public string name { get; set; }
        public string elementType { get; set; }
        public int viewNumber { get; set; }
        public int groupNumber { get; set; }
    }
    class FormGroup: FormElement
    {
        public bool repeating { get; set; }
        public string grpbinding { get; set; }
        public IList<FormElement> Elements { get; set; }          
    } 
}

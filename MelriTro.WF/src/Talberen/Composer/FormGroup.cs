/*
 * Form element that adds a repeating flag, a group binding and nested child elements.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormGroup : FormElement
    {
        public bool repeating { get; set; }
        public string grpbinding { get; set; }
        public IList<FormElement> Elements { get; set; }
    }
}

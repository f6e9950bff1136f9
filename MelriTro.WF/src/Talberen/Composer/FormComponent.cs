/*
 * Plain data holder for a form component: its id, type, number, binding and a list of Rule
 * objects.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormComponent
    {
        public string id { get; set; }
        public string type { get; set; }
        public int componentNumber { get; set; }
        public string binding { get; set; }
        public IList<Rule> rules { get; set; } 
    }
}

/*
 * Describes one numbered form component with its type, its data binding and the list of Rule
 * entries attached to it.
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

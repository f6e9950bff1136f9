/*
 * Describes one form view with its labels, numbering and the elements it contains, along with a
 * nextGroupNumber counter.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormView
    {
        public string name { get; set; }
        public string spGroup { get; set; }
        public string label{ get; set; }
        public string id { get; set; }
        public int viewNumber { get; set; }
        public int nextGroupNumber { get; set; }
        public string uniqNumber { get; set; }
        public IList<FormElement> Elements { get; set; }
    }
}

/*
 * Describes a value range for a form field, listing static values whose label and value start out
 * as the same string.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormDataRange
    {
        public string type { get; set; }
        public List<FormDataRangeStaticValue> rangeValues { get; set; }
    }
    public class FormDataRangeStaticValue
    {
        public FormDataRangeStaticValue(string value)
        {
            label = value;
            this.value = value;
        }
        public string label { get; set; }
        public string value { get; set; }
    }
}

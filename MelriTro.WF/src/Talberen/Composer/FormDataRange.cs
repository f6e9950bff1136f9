/*
 * Data holder for a range: a type string and a list of static values.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormDataRange
    {
        public string type { get; set; }
        public List<FormDataRangeStaticValue> rangeValues { get; set; }
    }
}

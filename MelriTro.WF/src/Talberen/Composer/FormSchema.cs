/*
 * Wraps a list of FormDataSchema entries under Form_Data.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormSchema
    {
        public IList<FormDataSchema> Form_Data { get; set; }
    }

}

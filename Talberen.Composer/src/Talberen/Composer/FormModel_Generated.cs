/*
 * Top-level form model holding its views, data schemas and images, plus a nextViewNumber counter.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormModel
    {   
        public int nextViewNumber { get; set; }
        public IList<FormView> View { get; set; }
        public IList<FormSchema> Schema { get; set; }
        public ComposerImages images { get; set; }   
    }
    public class FormSchema
    {
        public IList<FormDataSchema> Form_Data { get; set; }
    }
}

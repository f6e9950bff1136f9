/*
 * Root data holder for a form: the next view number, its views, its schemas and its images.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormModel
    {
        public int nextViewNumber { get; set; }
        public IList<ComposerFormView> View { get; set; }
        public IList<FormSchema> Schema { get; set; }
        public ComposerImages images { get; set; }
    }
}

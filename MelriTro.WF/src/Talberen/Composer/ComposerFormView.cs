using System.Collections.Generic;
using System.Linq;

namespace Talberen.Composer
{
    /// <summary>
    /// One view of the form. nextGroupNumber tracks the numbering of groups that are added to it.
    /// </summary>
    public class ComposerFormView
    {
        /// <summary>
        /// name of the view.  Internal.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// @spGroup:  Required for GrpForm, must deleted from the Form Schema for Xaml and ActiveX forms
        /// </summary>
        public string spGroup { get; set; }
        public string label { get; set; }
        public string id { get; set; }
        public int viewNumber { get; set; }
        public int nextGroupNumber { get; set; }
        /// <summary>
        /// uniqNumber is held as a string, unlike the integer numbers above.
        /// </summary>
        public string uniqNumber { get; set; }
        public IList<FormElement> Elements { get; set; }
    }
}

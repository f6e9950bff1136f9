using System;
using System.Collections.Generic;

namespace Talberen.Composer
{
    /// <summary>
    /// A node in the form data schema. Children are nested in Form_Data, which forms a tree.
    /// </summary>
    public class FormDataSchema
    {
        public string id { get; set; }
        public string binding { get; set; }
        /// <summary>
        /// Type represents the IA form data schema element type to enable XML to 
        /// express the schema in an easier more concise manner.
        /// </summary>
        public string type { get; set; }
        public string datatype { get; set; }
        public string value { get; set; }
        public string nodeName { get; set; }
        public bool encrypt { get; set; }
        public string SPFieldName { get; set; }
        public string SPFieldFunction { get; set; }
        public bool isLeaf { get; set; }
        public bool isRepeating { get; set; }
        /// <summary>
        /// Required field.  NOTE" "required" is a keyword so it must be prefaced with an "@" symbol where used
        /// </summary>
        public bool @required { get; set; }
        public string pattern { get; set; }
        /// <summary>
        /// maxLength is kept as a string, so it is not parsed or range-checked here.
        /// </summary>
        public string maxLength { get; set; }
        /// <summary>
        /// The range the schema element is available to hold.
        /// This is bound to InFormElementExposed.range.
        /// </summary>
        public FormDataRange range { get; set; }
        /// <summary>
        /// Child nodes. This may be null on leaf elements.
        /// </summary>
        public IList<FormDataSchema> Form_Data { get; set; }
        public bool AvailableForReporting { get; set; }
    }
}

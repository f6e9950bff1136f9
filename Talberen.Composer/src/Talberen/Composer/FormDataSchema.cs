/*
 * Describes one node of a form's data schema with its binding, type, validation settings and
 * optional range. Form_Data holds child nodes of the same type, so a schema forms a tree.
 */
using System.Collections.Generic;

namespace Talberen.Composer
{
    public class FormDataSchema
    {
        public string id { get; set; }
        public string binding { get; set; }
        public string type { get; set; }
        public string datatype { get; set; }
        public string value { get; set; }
        public string nodeName { get; set; }
        public bool encrypt { get; set; }
        public string SPFieldName { get; set; }
        public string SPFieldFunction { get; set; }
        public bool isLeaf { get; set; }
        public bool isRepeating { get; set; }
        public bool required { get; set; }
        public string pattern { get; set; }
        /// <summary>
        /// Kept as a string, not a number, so no range check happens here.
        /// </summary>
        public string maxLength { get; set; }
        public FormDataRange range { get; set; }
        public IList<FormDataSchema> Form_Data { get; set; }
        public bool AvailableForReporting{ get; set; }
    }
}

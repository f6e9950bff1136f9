/*
 * Describes the JSON shape of validation rules. The DataModelValidator filter deserializes a
 * stored value into a list of ModelDetails, and each ModelDetails names a model and lists
 * per-property rules.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
        public class ControllerDetails
        {
            public string controllerName { get; set; }

            public List<ModelDetails> ModelDetails { get; set; }
        }
        public class ModelDetails
        {
            public string modelName { get; set; }
            public List<PropertyDetails> propertyDetails { get; set; }
        }

        public class PropertyDetails
        {
            public string propertyName { get; set; }
            /// <summary>
            /// A null minLength or maxLength turns that check off; lengths are compared against the
            /// value's ToString() text.
            /// </summary>
            public int? minLength { get; set; }
            public int? maxLength { get; set; }
            /// <summary>
            /// The regex is skipped when it is null or empty.
            /// </summary>
            public string regex { get; set; }
            public bool required { get; set; }
            public string dateFormat { get; set; }
        }
    
}

/*
 * Describes one field of a reference data set: its name, description, type name, length,
 * nullability and the name it maps to, plus flags for visibility, read-only use and calculation
 * with an optional formula. The constructor sets every value, and each value can be changed
 * afterwards through a plain get/set property that does no checks.
 */
namespace Talberen.Core.FinxServiceProxy.Data.ReferenceData
{
    public class ReferenceDataModel
    {
        private string fieldName;
        private string fieldDescription;
        private string fieldType;
        private string fieldFormula;
        /// <summary>
        /// Nullable, but the constructor always stores an int here. It becomes null only when a
        /// caller assigns null through FieldLength.
        /// </summary>
        private int? fieldLength;
        private bool allowNulls;
        private string mappedTo;
        private bool calculatedColumn;
        private bool isVisible;
        private bool isReadOnly;

        /// <summary>
        /// The optional arguments default to a visible, editable, non-calculated field with an
        /// empty formula. Because fLength is a plain int, a new model always starts with a length
        /// value, such as 0, and never with null.
        /// </summary>
        public ReferenceDataModel(string fName, string fDesc, string fType, int fLength, bool allowNulls, string mappedTo, bool isVisible = true, bool isReadOnly = false, bool CalculatedColumn= false, string fieldFormula = "")
        {
            FieldName = fName;
            FieldDescription = fDesc;
            FieldType = fType;
            AllowNulls = allowNulls;
            FieldLength= fLength;
            MappedTo = mappedTo;
            IsVisible = isVisible;
            IsReadOnly = isReadOnly;

            // The parameter has the same name as the property, so this. is needed. Without it the
            // parameter would be assigned to itself and CalculatedColumn would keep its default of
            // false.
            this.CalculatedColumn = CalculatedColumn;
            FieldFormula = fieldFormula;
        }
        
        public string FieldName
        {
            get
            {
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }
        public string FieldDescription
        {
            get
            {
                return fieldDescription;
            }
            set
            {
                fieldDescription = value;
            }
        }
        public string FieldType
        {
            get
            {
                return fieldType;
            }
            set
            {
                fieldType = value;
            }
        }
        public string FieldFormula
        {
            get
            {
                return fieldFormula;
            }
            set
            {
                fieldFormula = value;
            }
        }
        public int? FieldLength
        {
            get
            {
                return fieldLength;
            }
            set
            {
                fieldLength = value;
            }
        }
        public bool AllowNulls
        {
            get
            {
                return allowNulls;
            }
            set
            {
                allowNulls = value;
            }
        }
        public string MappedTo
        {
            get
            {
                return mappedTo;
            }
            set
            {
                mappedTo = value;
            }
        }
        public bool CalculatedColumn
        {
            get
            {
                return calculatedColumn;
            }
            set
            {
                calculatedColumn = value;
            }
        }
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
            set
            {
                isReadOnly = value;
            }
        }
    }
}

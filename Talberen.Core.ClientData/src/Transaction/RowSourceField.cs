namespace Talberen.Core.ClientData.Transaction
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Represents a field of a transaction row.
    /// </summary>
    public class RowSourceField
    {
        /// <summary>
        /// Gets or sets the default debit sap value.
        /// </summary>
        public string DefaultDebitSapValue { get; set; }

        /// <summary>
        /// Gets or sets the default credit sap value.
        /// </summary>
        public string DefaultCreditSapValue { get; set; }

        /// <summary>
        /// Gets or sets the credit values.
        /// </summary>
        public string CreditValues { get; set; }

        /// <summary>
        /// Gets or sets the debit values.
        /// </summary>
        public string DebitValues { get; set; }

        /// <summary>
        /// Gets or sets the CellFormatting.
        /// </summary>
        public object CellFormatting { get; set; }

        /// <summary>
        /// Gets or sets the Comment.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the ExcelTransformDetails.
        /// </summary>
        public ExcelTransform ExcelTransformDetails { get; set; }

        /// <summary>
        /// Gets or sets the FieldSpecialType.
        /// </summary>
        public string FieldSpecialType { get; set; }

        /// <summary>
        /// Gets or sets the FieldType.
        /// </summary>
        public string FieldType { get; set; }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the LogGuid.
        /// </summary>
        public string LogGuid { get; set; }

        /// <summary>
        /// Gets or sets the LongTextFmInfo.
        /// </summary>
        public string LongTextFmInfo { get; set; }

        /// <summary>
        /// Gets or sets the MappedValue.
        /// </summary>
        public string MappedValue { get; set; }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Read.
        /// </summary>
        public bool Read { get; set; }

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the WriteValueType.
        /// </summary>
        public WriteValueAs WriteValueType { get; set; }

        public string XmlListofValues { get; set; }

        public RowSourceField Clone()
        {
            return (RowSourceField)MemberwiseClone();
        }

        /// <summary>
        /// Gets or sets the FieldNameMapped.
        /// </summary>
        public string FieldNameMapped { get; set; }

        /// <summary>
        /// Gets or sets the FieldID.
        /// </summary>
        public string FieldID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsRequired.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the ListofValues.
        /// </summary>
        public XElement ListofValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SkipTransaction.
        /// </summary>
        public bool SkipTransaction { get; set; }

        /// <summary>
        /// Gets or sets the client side padding type (ex: StringWithLeadingZeros).
        /// </summary>
        public string PaddingType { get; set; }

        /// <summary>
        /// Gets or sets the legnth of the field
        /// </summary>
        public Int32 FieldLength { get; set; }

        /// <summary>
        /// Gets or sets the value whether field is debit credit indicator
        /// </summary>
        public bool IsDebitCredit { get; set; }

        /// <summary>
        /// Current Filed is Skip Indictor Y/N
        /// </summary>
        public bool SkipFieldIndictor { get; set; }

        /// <summary>
        /// IsValidateByList
        /// </summary>
        public bool IsValidateByList { get; set; }
        public string TechnicalDesc { get; set; }
        public string TechnicalName { get; set; }
    }
}

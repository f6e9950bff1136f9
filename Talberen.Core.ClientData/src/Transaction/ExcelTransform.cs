namespace Talberen.Core.ClientData.Transaction
{
    /// <summary>
    /// Class to store the excel transform information.
    /// </summary>
    public class ExcelTransform
    {
        /// <summary>
        /// Property to get/set the formula for settings.
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// Property to get/set the stored formula for settings.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string FormulaStored { get; set; }
        /// <summary>
        /// Property to get/set the column used for formula evaluation.
        /// </summary>
        public string FormulaEvaluationColumn { get; set; }
        /// <summary>
        /// Property to get/set the row to start formula evaluation.
        /// </summary>
        public int FormulaStartRow { get; set; }


        /// <summary>
        /// Shallow copy; for these string and int properties that gives an independent copy.
        /// </summary>
        public ExcelTransform Clone()
        {
            return (ExcelTransform)this.MemberwiseClone();
        }
    }
}

namespace Talberen.Composer
{
    /// <summary>
    /// A single allowed value for a range, with its display label.
    /// </summary>
    public class FormDataRangeStaticValue
    {
        /// <summary>
        /// Instantiates an FormDataRangeStaticValue class,
        /// where the Value and Label are the same.
        /// </summary>
        public FormDataRangeStaticValue(string value)
        {
            // The label defaults to the value. Setting either one later does not update the other.
            this.label = value;
            this.value = value;
        }

        public string label { get; set; }
        public string value { get; set; }
    }
}

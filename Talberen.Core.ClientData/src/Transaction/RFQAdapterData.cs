namespace Talberen.Core.ClientData.Transaction
{
    using System.Collections.Generic;
    using Talberen.Core.ClientData.ReferenceData;

    /// <summary>
    /// Represents RFQ adapter data class
    /// </summary>
    public class RFQAdapterData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RFQAdapterData"/> class
        /// </summary>
        public RFQAdapterData()
        {
            this.Fields = new List<ReferenceDataField>();
        }

        /// <summary>
        /// Gets or sets a list of Reference Data Fields
        /// </summary>
        public List<ReferenceDataField> Fields { get; set; }

        /// <summary>
        /// This method clones the RFQAdapterData
        /// </summary>
        /// <returns>Cloned RFQ adapter data object</returns>
        public RFQAdapterData Clone()
        {
            var rfqAdapterData = new RFQAdapterData();

            // A null Fields list in the source gives a clone with an empty list. Each field is
            // cloned, so no ReferenceDataField instance is shared.
            if (this.Fields != null)
            {
            foreach (var field in this.Fields)
                {
                    rfqAdapterData.Fields.Add(field.Clone());
                }
            }

            return rfqAdapterData;
        }
    }
}

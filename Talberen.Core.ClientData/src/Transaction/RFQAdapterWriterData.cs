using System.Collections.Generic;
using Talberen.Core.ClientData.ReferenceData;

namespace Talberen.Core.ClientData.Transaction
{
    /// <summary>
    /// Represents RFQ adapter data class
    /// </summary>
    public class RFQAdapterWriterData
    {
        /// <summary>
        /// Gets or sets a list of Reference Data Fields
        /// </summary>
        public List<ReferenceDataField> Fields { get; set; }

        /// <summary>
        /// Fields is never null after construction, so Clone can add to the new instance's list
        /// without checking.
        /// </summary>
        public RFQAdapterWriterData()
        {
            this.Fields = new List<ReferenceDataField>();
        }

        /// <summary>
        /// This method clones the RFQAdapterData
        /// </summary>
        /// <returns>Cloned RFQ adapter data object</returns>
        public RFQAdapterWriterData Clone()
        {
            var rfqAdapterData = new RFQAdapterWriterData();

            // A null source list yields an empty list in the clone. A null element inside the list
            // makes Clone throw.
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

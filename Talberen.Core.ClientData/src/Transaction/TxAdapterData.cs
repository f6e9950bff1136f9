namespace Talberen.Core.ClientData.Transaction
{
    using System.Collections.Generic;

    /// <summary>
    /// TxAdapterData is used for Transaction SAP Integration by Talberen Interface
    /// </summary>
    public class TxAdapterData
    {
        /// <summary>
        /// Initializes a new instance of the TxAdapterData class.
        /// </summary>
        public TxAdapterData()
        {
            this.Fields = new List<RowSourceField>();
            this.LoopsInfo = new List<LoopData>();
            this.CustomLogs = new List<RowSourceField>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether FirstRun.
        /// </summary>
        public bool FirstRun { get; set; }

        public string CustomLogFilterRunIdentifier { get; set; }

        /// <summary>
        /// Gets or sets a list of Set Fields.
        /// </summary>
        public List<RowSourceField> Fields { get; set; }

        /// <summary>
        /// Gets or sets a list of Loop Informations.
        /// </summary>
        public List<LoopData> LoopsInfo { get; set; }

        /// <summary>
        /// Gets or sets the custom logs.
        /// </summary>
        public List<RowSourceField> CustomLogs { get; set; }

        /// <summary>
        /// This method clones the TxAdapterData.
        /// </summary>
        /// <returns>Cloned TxAdapterData object.</returns>
        public TxAdapterData Clone()
        {
            TxAdapterData s = new TxAdapterData();
            s.FirstRun = this.FirstRun;
            s.CustomLogFilterRunIdentifier = this.CustomLogFilterRunIdentifier;

            if (this.Fields != null)
            {
            foreach (var field in this.Fields)
            {
                s.Fields.Add(field.Clone());
            }
            }

            if (this.LoopsInfo != null)
            {
            foreach (var loopData in this.LoopsInfo)
            {
                s.LoopsInfo.Add(loopData.Clone());
            }
            }

            if (this.CustomLogs != null)
            {
            foreach (var customLog in this.CustomLogs)
            {
                s.CustomLogs.Add(customLog.Clone());
            }
        }

            return s;
        }
    }
}

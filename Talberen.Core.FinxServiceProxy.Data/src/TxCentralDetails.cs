using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data
{
    /// <summary>
    /// Represents Central File Details
    /// </summary>
    public class TxCentralDetails : CentralDetails
    {
        /// <summary>
        /// Gets the RecordingMode
        /// </summary>
        public string RecordingMode { get; set; }

        /// <summary>
        /// Gets the TcodeUsed
        /// </summary>
        public string TcodeUsed { get; set; }

        /// <summary>
        /// Gets the DataReviewProcess
        /// </summary>
        public string DataReviewProcess { get; set; }

        /// <summary>
        /// Gets whether script is GuiDependent or not
        /// </summary>
        public bool GuiDependency { get; set; }

        /// <summary>
        /// Gets Solution Type
        /// </summary>
        public string SolutionType { get; set; }

        /// <summary>
        /// Gets Allowed Actions
        /// </summary>
        public string AllowedActions { get; set; }

        /// <summary>
        /// Gets Script Guid
        /// </summary>
        public string ScriptGuid { get; set; }

        /// <summary>
        /// Gets Script StoreRefId
        /// </summary>
        public string ScriptStorerefid { get; set; }

        /// <summary>
        /// Gets Script Document Version
        /// </summary>
        public string ScriptVersion { get; set; }
    }
}

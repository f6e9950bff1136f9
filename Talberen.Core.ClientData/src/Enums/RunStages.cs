namespace Talberen.Core.ClientData.Enums
{
    using System;

    /// <summary>
    /// Enum RunStages
    /// </summary>
    public enum RunStages
    {
        /// <summary>
        /// Defines the default.
        /// </summary>
        Default,

        /// <summary>
        /// Defines the reading.
        /// </summary>
        Reading,

        /// <summary>
        /// Defines the writing.
        /// </summary>
        Writing,

        /// <summary>
        /// Defines the run stopping.
        /// </summary>
        RunStopping,

        /// <summary>
        /// Defines the run aborted.
        /// </summary>
        RunAborted,

        /// <summary>
        /// Defines the run completed.
        /// </summary>
        RunCompleted,

        /// <summary>
        /// Defines the writing log.
        /// </summary>
        WritingLog,

        /// <summary>
        /// Defines the run validation.
        /// </summary>
        RunValidation,

        /// <summary>
        /// Defines the run started.
        /// </summary>
        RunStarted,

        /// <summary>
        /// Defines the validate rule check aborted.
        /// </summary>
        ValidateRuleCheckAborted,

        /// <summary>
        /// Defines the validate rule check completed.
        /// </summary>
        ValidateRuleCheckCompleted,

        /// <summary>
        /// Defines the total no of records.
        /// </summary>
        TotalNoOfRecords,

        /// <summary>
        /// Defines the simulate rule check aborted.
        /// </summary>
        SimulateRuleCheckAborted
    }
}

namespace MelriTro.Logging
{
    /// <summary>
    /// Options passed to FinxLoggerConfiguration.Config when building the logger factory.
    /// </summary>
    public class LogSettings
    {
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; set; }
    }
}

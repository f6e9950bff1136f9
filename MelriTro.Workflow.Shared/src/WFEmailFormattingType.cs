namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Used by finx Data transfer lib for Mail Format
    /// </summary>
    public enum WFEmailFormattingType : byte
    {
        /// <summary>
        /// Zero is Html, the default for an unset field.
        /// </summary>
        Html = 0,
        Text = 1,
        HtmlAndText = 2,
        DoNotFormat = 3
    }
}

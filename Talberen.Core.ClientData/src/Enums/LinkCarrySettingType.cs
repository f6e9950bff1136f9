namespace Talberen.Core.ClientData.Enums
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies which setting will be carry-forward to next link run
    /// </summary>
    public enum LinkCarrySettingType
    {
        /// <summary>
        /// Default setting apply to individual script
        /// </summary>
        [Description("IDC_AllFromIndividualScript")]  // This shouldn't !! change because it's associated to value stored in the saved chain
        UseIndividualScriptSettings,

        /// <summary>
        /// Use run setting applied to 1st script
        /// </summary>
        [Description("IDC_AllfromFirstScript")]  // This shouldn't !! change because it's associated to value stored in the saved chain
        UseFirstScriptSettings,

        /// <summary>
        /// Use run setting applied to the previous link
        /// </summary>
        [Description("Use previous script settings")] // only applies with Global settings
        UsePreviousScriptSettings,
    }
}

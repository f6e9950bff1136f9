namespace Talberen.Core.ClientData.Enums
{
    using System.ComponentModel;

    /// <summary>
    /// Chain linksettings run type 
    /// </summary>
    public enum ChainRunSettingsType
    {
        /// <summary>
        /// Initializes Firsts Script to be executed for next the links 
        /// </summary>
        [Description("IDC_AllfromFirstScript")]
        AllFromFirstScript,

        /// <summary>
        /// specify the running Script type for LinkExecution
        /// </summary>
        [Description("IDC_AllFromIndividualScript")]// This shouldn't !! change because it's associated to value stored in the saved chain
        AllFromIndividualScript,

        /// <summary>
        /// TO Specify the Custom Name 
        /// </summary>
        [Description("IDC_Custom")]
        Custom,

        /// <summary>
        /// LinkSpecific
        /// </summary>
        [Description("IDC_LinkSpecific")]
        LinkSpecific
    }
}

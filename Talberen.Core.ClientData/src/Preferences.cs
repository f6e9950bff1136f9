/*
 * Plain set of Boolean switches with no logic; every flag starts false until assigned.
 * EScriptMetaData refers to an instance through its Preferences property, which stays null until
 * one is set.
 */
#region Using Directive


#endregion

namespace Talberen.Core.ClientData
{
    public class Preferences
    {
        #region Public Variables

        public bool AllowDesktopScheduling { get; set; }

        public bool AllowDesktopScheduling_Access { get; set; }

        public bool AllowDesktopScheduling_Excel { get; set; }

        public bool AllowDesktopScheduling_Text { get; set; }

        public bool AllowDesktopScheduling_Xml { get; set; }

        public bool EnableAdaptiveQueryThrottling { get; set; }

        public bool RunOnErrors { get; set; }

        public bool RunReasonRequired { get; set; }

        public bool TrackNoDataReviewProcess { get; set; }

        #endregion
    }

}

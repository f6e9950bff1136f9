namespace Talberen.ralneDor.ApplicationPages {
    
    
    public partial class SPMinuteScheduleControl {
        
        /// <summary>
        /// beginSecondTextBox control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox beginSecondTextBox;
        
        /// <summary>
        /// endSecondTextBox control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox endSecondTextBox;
        
        /// <summary>
        /// intervalTextBox control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TextBox intervalTextBox;
    }
}

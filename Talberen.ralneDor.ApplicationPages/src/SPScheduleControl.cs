/*
 * Base for user controls that read and write a SharePoint schedule, with an edit-mode flag.
 */
using System.Web.UI;

namespace Talberen.ralneDor.ApplicationPages
{
    public abstract class SPScheduleControl : UserControl
    {
        public abstract Microsoft.SharePoint.SPSchedule Schedule { get; set; }

        public bool IsEditMode { get; set; }
    }
}

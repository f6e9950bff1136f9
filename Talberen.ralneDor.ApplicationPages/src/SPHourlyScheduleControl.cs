/*
 * Edits an hourly SharePoint schedule through two minute text boxes: the getter builds an
 * SPHourlySchedule from their numbers, and the setter writes a schedule's minutes back,
 * zero-padded to two digits.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Talberen.ralneDor.ApplicationPages
{
    public class SPHourlyScheduleControl : Talberen.ralneDor.ApplicationPages.SPScheduleControl
    {
        #region Webcontrols

        protected TextBox beginMinuteTextBox;
        protected TextBox beginSecondTextBox;
        protected TextBox endMinuteTextBox;
        protected TextBox endSecondTextBox;

        #endregion

        public override SPSchedule Schedule
        {
            get
            {
                // int.Parse throws a FormatException on empty or non-numeric text; the second text
                // boxes are never read.
                return new SPHourlySchedule
                {
                    BeginMinute = int.Parse(beginMinuteTextBox.Text),
                    EndMinute = int.Parse(endMinuteTextBox.Text)
                };
            }
            set
            {
                // The cast throws an InvalidCastException for any schedule that is not an
                // SPHourlySchedule; "d2" turns minute 5 into "05".
                SPHourlySchedule schedule = (SPHourlySchedule)value;
                beginMinuteTextBox.Text = schedule.BeginMinute.ToString("d2");
                endMinuteTextBox.Text = schedule.EndMinute.ToString("d2");
            }
        }

    }
}

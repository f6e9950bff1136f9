/*
 * Exposes a daily schedule's begin and end time as six text boxes for hour, minute and second, so
 * the Schedule property can both fill the boxes from an existing schedule and build a new one from
 * what was typed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace Talberen.ralneDor.ApplicationPages
{
    public class SPDailyScheduleControl : SPScheduleControl
    {
        protected System.Web.UI.WebControls.TextBox beginHourTextBox;
        protected System.Web.UI.WebControls.TextBox beginMinuteTextBox;
        protected System.Web.UI.WebControls.TextBox beginSecondTextBox;
        protected System.Web.UI.WebControls.TextBox endHourTextBox;
        protected System.Web.UI.WebControls.TextBox endMinuteTextBox;
        protected System.Web.UI.WebControls.TextBox endSecondTextBox;

        /// <summary>
        /// Setting and then getting round-trips the values through the boxes' text, so the getter
        /// only works after the boxes hold numbers.
        /// </summary>
        public override SPSchedule Schedule
        {
            get
            {
                // Each box goes through int.Parse, so empty or non-numeric text throws a
                // FormatException instead of yielding a default.
                SPDailySchedule _schedule = new SPDailySchedule();
                _schedule.BeginHour = int.Parse(beginHourTextBox.Text);
                _schedule.BeginMinute = int.Parse(beginMinuteTextBox.Text);
                _schedule.BeginSecond = int.Parse(beginSecondTextBox.Text);
                _schedule.EndHour = int.Parse(endHourTextBox.Text);
                _schedule.EndMinute = int.Parse(endMinuteTextBox.Text);
                _schedule.EndSecond = int.Parse(endSecondTextBox.Text);
                return _schedule;
            }
            set
            {
                // The cast throws InvalidCastException for any schedule that is not an
                // SPDailySchedule; "d2" pads each value to two digits, so 7 is shown as "07".
                SPDailySchedule _schedule = (SPDailySchedule)value;
                beginHourTextBox.Text = _schedule.BeginHour.ToString("d2");
                beginMinuteTextBox.Text = _schedule.BeginMinute.ToString("d2");
                beginSecondTextBox.Text = _schedule.BeginSecond.ToString("d2");
                endHourTextBox.Text = _schedule.EndHour.ToString("d2");
                endMinuteTextBox.Text = _schedule.EndMinute.ToString("d2");
                endSecondTextBox.Text = _schedule.EndSecond.ToString("d2");
            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}

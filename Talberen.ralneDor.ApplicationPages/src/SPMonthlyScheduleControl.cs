/*
 * Edits a monthly SharePoint schedule through eight text boxes that hold the begin and end day,
 * hour, minute and second. The Schedule getter builds an SPMonthlySchedule from the box texts, and
 * the setter writes a schedule's values back into them.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Talberen.ralneDor.ApplicationPages
{
    public class SPMonthlyScheduleControl : SPScheduleControl
    {
        protected TextBox beginDayTextBox;
        protected TextBox beginHourTextBox;
        protected TextBox beginMinuteTextBox;
        protected TextBox beginSecondTextBox;
        protected TextBox endDayTextBox;
        protected TextBox endHourTextBox;
        protected TextBox endMinuteTextBox;
        protected TextBox endSecondTextBox;


        public override SPSchedule Schedule
        {
            get
            {
                // Each box is read with int.Parse, so empty or non-numeric text throws a
                // FormatException. "07" reads as 7, and values are passed on with no range check.
                return new SPMonthlySchedule { BeginDay = int.Parse(this.beginDayTextBox.Text), BeginHour = int.Parse(this.beginHourTextBox.Text), BeginMinute = int.Parse(this.beginMinuteTextBox.Text), BeginSecond = int.Parse(this.beginSecondTextBox.Text), EndDay = int.Parse(this.endDayTextBox.Text), EndHour = int.Parse(this.endHourTextBox.Text), EndMinute = int.Parse(this.endMinuteTextBox.Text), EndSecond = int.Parse(this.endSecondTextBox.Text) };
            }

            set
            {
                // Only an SPMonthlySchedule can be assigned; any other SPSchedule type makes the
                // cast throw InvalidCastException.
                SPMonthlySchedule schedule = (SPMonthlySchedule)value;
                // "d2" pads to two digits, so 5 becomes "05" and 12 stays "12".
                this.beginDayTextBox.Text = schedule.BeginDay.ToString("d2");
                this.beginHourTextBox.Text = schedule.BeginHour.ToString("d2");
                this.beginMinuteTextBox.Text = schedule.BeginMinute.ToString("d2");
                this.beginSecondTextBox.Text = schedule.BeginSecond.ToString("d2");
                this.endDayTextBox.Text = schedule.EndDay.ToString("d2");
                this.endHourTextBox.Text = schedule.EndHour.ToString("d2");
                this.endMinuteTextBox.Text = schedule.EndMinute.ToString("d2");
                this.endSecondTextBox.Text = schedule.EndSecond.ToString("d2");
            }
        }
    }
}

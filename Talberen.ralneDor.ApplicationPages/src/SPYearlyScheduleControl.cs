/*
 * Binds a yearly SharePoint schedule to an edit form of ten text boxes: the begin and end month,
 * day, hour, minute and second. The Schedule getter parses each box into a new SPYearlySchedule,
 * and the setter writes a schedule's parts back as two-digit text. There are no lists to fill, so
 * no load step is needed before the property is used.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Talberen.ralneDor.ApplicationPages
{
    public class SPYearlyScheduleControl : SPScheduleControl
    {
        protected TextBox beginMonthTextBox;
        protected TextBox beginDayTextBox;
        protected TextBox beginHourTextBox;
        protected TextBox beginMinuteTextBox;
        protected TextBox beginSecondTextBox;
        protected TextBox endMonthTextBox;
        protected TextBox endDayTextBox;
        protected TextBox endHourTextBox;
        protected TextBox endMinuteTextBox;
        protected TextBox endSecondTextBox;

        public override SPSchedule Schedule
        {
            get
            {
                // Every read makes a new schedule. Int32.Parse throws FormatException on an empty
                // or non-numeric box. Numbers pass through without range checks, so month text
                // "13" becomes 13.
                var schedule = new SPYearlySchedule();
                schedule.BeginDay = Int32.Parse(this.beginDayTextBox.Text);
                schedule.BeginMonth = Int32.Parse(this.beginMonthTextBox.Text);
                schedule.BeginHour = Int32.Parse(this.beginHourTextBox.Text);
                schedule.BeginMinute = Int32.Parse(this.beginMinuteTextBox.Text);
                schedule.BeginSecond = Int32.Parse(this.beginSecondTextBox.Text);
                schedule.EndDay = Int32.Parse(this.endDayTextBox.Text);
                schedule.EndMonth = Int32.Parse(this.endMonthTextBox.Text);
                schedule.EndHour = Int32.Parse(this.endHourTextBox.Text);
                schedule.EndMinute = Int32.Parse(this.endMinuteTextBox.Text);
                schedule.EndSecond = Int32.Parse(this.endSecondTextBox.Text);
                return schedule;
            }
            set
            {
                // Passing any schedule other than an SPYearlySchedule throws InvalidCastException
                // here.
                var schedule = (SPYearlySchedule)value;
                // The d2 format zero-pads, so day 3 and month 9 display as "03" and "09", and the
                // getter parses them back to 3 and 9.
                this.beginDayTextBox.Text = schedule.BeginDay.ToString("d2");
                this.beginMonthTextBox.Text = schedule.BeginMonth.ToString("d2");
                this.beginHourTextBox.Text = schedule.BeginHour.ToString("d2");
                this.beginMinuteTextBox.Text = schedule.BeginMinute.ToString("d2");
                this.beginSecondTextBox.Text = schedule.BeginSecond.ToString("d2");
                this.endDayTextBox.Text = schedule.EndDay.ToString("d2");
                this.endMonthTextBox.Text = schedule.EndMonth.ToString("d2");
                this.endHourTextBox.Text = schedule.EndHour.ToString("d2");
                this.endMinuteTextBox.Text = schedule.EndMinute.ToString("d2");
                this.endSecondTextBox.Text = schedule.EndSecond.ToString("d2");
            }
        }
    }
}

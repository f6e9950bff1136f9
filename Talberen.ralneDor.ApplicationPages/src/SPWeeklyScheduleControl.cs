/*
 * Binds a weekly SharePoint schedule to an edit form. Eight protected controls hold the begin and
 * end day, hour, minute and second. The Schedule property builds an SPWeeklySchedule from their
 * text, or writes one back into them. Page_Load fills both day lists with the DayOfWeek names, so
 * each list index matches a DayOfWeek value.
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
    public class SPWeeklyScheduleControl : SPScheduleControl
    {
        protected TextBox beginHourTextBox;
        protected TextBox beginMinuteTextBox;
        protected TextBox beginSecondTextBox;
        protected TextBox endHourTextBox;
        protected TextBox endMinuteTextBox;
        protected TextBox endSecondTextBox;
        /// <summary>
        /// Both lists hold the DayOfWeek names in enum order, so index 0 is Sunday and index 6 is
        /// Saturday; the Schedule property relies on this to cast an index straight to a day.
        /// </summary>
        protected DropDownList beginDayOfWeekList;
        protected DropDownList endDayOfWeekList;
        
        public override SPSchedule Schedule
        {
            get
            {
                // Every read builds a new schedule. Int32.Parse throws FormatException if any box
                // is empty or non-numeric, and the getter does not range-check the numbers.
                var schedule = new SPWeeklySchedule();
                // The cast works because list order equals the DayOfWeek values: selecting
                // "Monday" gives index 1, which is DayOfWeek.Monday.
                schedule.BeginDayOfWeek = (DayOfWeek)this.beginDayOfWeekList.SelectedIndex;
                schedule.BeginHour = Int32.Parse(this.beginHourTextBox.Text);
                schedule.BeginMinute = Int32.Parse(this.beginMinuteTextBox.Text);
                schedule.BeginSecond = Int32.Parse(this.beginSecondTextBox.Text);
                schedule.EndDayOfWeek = (DayOfWeek)this.endDayOfWeekList.SelectedIndex;
                schedule.EndHour = Int32.Parse(this.endHourTextBox.Text);
                schedule.EndMinute = Int32.Parse(this.endMinuteTextBox.Text);
                schedule.EndSecond = Int32.Parse(this.endSecondTextBox.Text);
                return schedule;
            }
            set
            {
                // Passing any schedule that is not an SPWeeklySchedule throws InvalidCastException
                // here.
                var schedule = (SPWeeklySchedule)value;
                this.beginDayOfWeekList.SelectedIndex = (int)schedule.BeginDayOfWeek;
                // The d2 format zero-pads, so hour 7 shows as "07", and the getter's Int32.Parse
                // reads it back as 7.
                this.beginHourTextBox.Text = schedule.BeginHour.ToString("d2");
                this.beginMinuteTextBox.Text = schedule.BeginMinute.ToString("d2");
                this.beginSecondTextBox.Text = schedule.BeginSecond.ToString("d2");
                this.endDayOfWeekList.SelectedIndex = (int)schedule.EndDayOfWeek;
                this.endHourTextBox.Text = schedule.EndHour.ToString("d2");
                this.endMinuteTextBox.Text = schedule.EndMinute.ToString("d2");
                this.endSecondTextBox.Text = schedule.EndSecond.ToString("d2");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only empty lists are filled, so items restored from view state on postback are kept
            // and rebinding does not reset the chosen day.
            if (beginDayOfWeekList.Items.Count == 0)
            {
                beginDayOfWeekList.DataSource = Enum.GetNames(typeof(DayOfWeek));
                beginDayOfWeekList.DataBind();
            }
            if (endDayOfWeekList.Items.Count == 0)
            {
                endDayOfWeekList.DataSource = Enum.GetNames(typeof(DayOfWeek));
                endDayOfWeekList.DataBind();
            }
        }
    }
}

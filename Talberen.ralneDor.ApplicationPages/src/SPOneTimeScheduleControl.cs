/*
 * Edits the single run time of a SharePoint one-time schedule through six text boxes, one per date
 * or time part. Page_Load fills blank boxes with the current local time. The Schedule setter
 * writes a given schedule's time into the boxes. The getter joins the boxes into one string and
 * parses it back into a new schedule.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talberen.ralneDor.ApplicationPages.BusinessAccessLayer;

using System.Globalization;

namespace Talberen.ralneDor.ApplicationPages
{
    public class SPOneTimeScheduleControl : SPScheduleControl
    {
        protected TextBox beginYearTextBox;
        protected TextBox beginMonthTextBox;
        protected TextBox beginDayTextBox;
        protected TextBox beginHourTextBox;
        protected TextBox beginMinuteTextBox;
        protected TextBox beginSecondTextBox;

        public override Microsoft.SharePoint.SPSchedule Schedule
        {
            get
            {
                string dateString = this.beginDayTextBox.Text + "/" + this.beginMonthTextBox.Text + "/" + this.beginYearTextBox.Text + " " + this.beginHourTextBox.Text + ":" + this.beginMinuteTextBox.Text + ":" + this.beginSecondTextBox.Text;
                // The format accepts padded and unpadded parts: day 5, month 3, year 2024 and
                // 9:7:0 give "5/3/2024 9:7:0", read as 5 March. A blank box or an invalid part
                // makes ParseExact throw FormatException.
                DateTime dateTime = DateTime.ParseExact(dateString, "d/M/yyyy H:m:s", CultureInfo.InvariantCulture);
                return new Microsoft.SharePoint.SPOneTimeSchedule(dateTime);
            }
            set
            {
                // Any schedule other than SPOneTimeSchedule makes this cast throw
                // InvalidCastException.
                Microsoft.SharePoint.SPOneTimeSchedule schedule = (Microsoft.SharePoint.SPOneTimeSchedule)value;
                // Year is padded to four digits and the other parts to two, and the getter's
                // format still reads them.
                this.beginYearTextBox.Text = schedule.Time.Year.ToString("d4");
                this.beginMonthTextBox.Text = schedule.Time.Month.ToString("d2");
                this.beginDayTextBox.Text = schedule.Time.Day.ToString("d2");
                this.beginHourTextBox.Text = schedule.Time.Hour.ToString("d2");
                this.beginMinuteTextBox.Text = schedule.Time.Minute.ToString("d2");
                this.beginSecondTextBox.Text = schedule.Time.Second.ToString("d2");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only a blank year box triggers the defaults, so a time already in the boxes is kept.
            if (string.IsNullOrEmpty(this.beginYearTextBox.Text.Trim()))
            {
                this.beginYearTextBox.Text = DateTime.Now.Year.ToString();
                this.beginMonthTextBox.Text = DateTime.Now.Month.ToString();
                this.beginDayTextBox.Text = DateTime.Now.Day.ToString();
                this.beginHourTextBox.Text = DateTime.Now.Hour.ToString();
                this.beginMinuteTextBox.Text = DateTime.Now.Minute.ToString();
                this.beginSecondTextBox.Text = DateTime.Now.Second.ToString();
            }
        }
    }
}

/*
 * Converts between an SPMinuteSchedule and three text boxes. Reading Schedule parses the begin
 * second, end second and interval from the boxes. Assigning it writes them back as two-digit
 * strings.
 */
using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace Talberen.ralneDor.ApplicationPages
{
    public partial class SPMinuteScheduleControl : SPScheduleControl
    {
        public override SPSchedule Schedule
        {
            get 
            {
                SPMinuteSchedule mSchedule = new SPMinuteSchedule();
                // Int32.Parse throws on empty or non-numeric text, and no range check is made
                // here.
                mSchedule.BeginSecond = Int32.Parse(beginSecondTextBox.Text);
                mSchedule.EndSecond = Int32.Parse(endSecondTextBox.Text);
                mSchedule.Interval = Int32.Parse(intervalTextBox.Text);

                return mSchedule; 
            }
            set
            {
                // The cast throws InvalidCastException for any other SPSchedule subtype, and "d2"
                // turns 5 into "05".
                SPMinuteSchedule mSchedule = (SPMinuteSchedule)value;
                beginSecondTextBox.Text = mSchedule.BeginSecond.ToString("d2");
                endSecondTextBox.Text = mSchedule.EndSecond.ToString("d2");
                intervalTextBox.Text = mSchedule.Interval.ToString("d2");
            }
        }

    }
}

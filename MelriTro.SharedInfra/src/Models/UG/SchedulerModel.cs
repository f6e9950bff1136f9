/*
 * Scheduler shapes: SchedulerJobGet and SystemJobDetailsGet are keyed read rows whose times and
 * rules are plain strings, and SchedulerJobUpdateModel changes a job's start, end and recurrence
 * rule using typed DateTime values.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;


namespace MelriTro.SharedInfra.Models.UG
{
	public class SchedulerJobGet
    {
        public string TaskID { get; set; }
		/// <summary>
		/// JobId is the key, not TaskID, so several rows may share a TaskID.
		/// </summary>
		[Key]
		public string JobId { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Start and End are strings here but DateTime in the update model, so values read from
		/// this class need parsing before they can be sent back.
		/// </summary>
		public string Start { get; set; }

		public string End { get; set; }

		public string RecurrenceRule { get; set; }

		public int State { get; set; }
	}

    public class SystemJobDetailsGet
    {
		[Key]
		public string Id { get; set; }
		public string Status { get; set; }

		public string JobType { get; set; }

		public string JobName { get; set; }

		public string Start { get; set; }

		public string Stopped { get; set; }

		public string Comments { get; set; }

		public string Type { get; set; }

		public string FreqRule { get; set; }
	}

    public class SchedulerJobUpdateModel
    {
        public string JobId	    { get; set; }
		/// <summary>
		/// Non-nullable, so an unset Start or End is sent as DateTime.MinValue rather than left
		/// out.
		/// </summary>
		public DateTime Start   { get; set; }
		public DateTime End     { get; set; }
		public string RecurrenceRule { get; set; }

    }
}

/*
 * Gives the task status display texts that are compared with stored task status values.
 */
using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct TaskStatusType
	{
		public const string Started = "Started";
		/// <summary>
		/// Approved holds "Approval In Progress", not "Approved".
		/// </summary>
		public const string Approved = "Approval In Progress";
		public const string Rejected = "Rejected";
		public const string Reassigned = "Reassigned";
		public const string Deferred = "Deferred";
		public const string WaitingOnSomeoneElse = "Waiting on someone else";
		public const string Completed = "Completed";
		public const string NotStarted = "Not Started";
		public const string InProgress = "In Progress";
		/// <summary>
		/// DueDate has no spaces, unlike the multi-word status texts.
		/// </summary>
		public const string DueDate = "DueDate";		
	}

}

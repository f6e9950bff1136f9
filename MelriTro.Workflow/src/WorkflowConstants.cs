/*
 * Defines shared string constants, including the Entering and Exiting markers that ServerConfig
 * writes to its debug log, plus an IComparer that orders WFAssignmentModel objects by their ID.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.Workflow
{
	public class WorkflowConstants
	{
		public const string ENTERING = "Entering";
		public const string EXITING = "Exiting";
		public static string BothDataFileAndSupportingDocument = "Both";
		public static string DataFile = "DataFile";
		public static string SupportingDocument = "SupportingDocument";
		public static string EncryptionKey = "CHANGEME";
	}

	public class AssignmentComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Both arguments must be WFAssignmentModel objects with a non-null ID, or the cast or
        /// .Value throws. The order is Guid.CompareTo on the IDs, usable with non-generic sorts
        /// such as ArrayList.Sort(IComparer).
        /// </summary>
        public int Compare(Object x, Object y)
        {
            MelriTro.Workflow.Shared.WFAssignmentModel objAssignmentXWFAssignmentModel = (MelriTro.Workflow.Shared.WFAssignmentModel)x;
            MelriTro.Workflow.Shared.WFAssignmentModel objAssignmentYWFAssignmentModel = (MelriTro.Workflow.Shared.WFAssignmentModel)y;

            Guid guidAssignmentXID = objAssignmentXWFAssignmentModel.ID.Value;
            Guid guidAssignmentYID = objAssignmentYWFAssignmentModel.ID.Value;

            return guidAssignmentXID.CompareTo(guidAssignmentYID);
        }
    }

}

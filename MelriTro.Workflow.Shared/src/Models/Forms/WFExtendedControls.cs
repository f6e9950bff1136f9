/*
 * Bundles a form's extra controls: extended buttons, attachment info, process control, and
 * participant and process history control lists. It also holds a WFLockType and a release date for
 * locked tasks.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class WFExtendedControls
    {
        public List<WFButtonProps> ExtendedButtons { get; set; }
        public AttachmentsInfo Attachments { get; set; }
        public ProcessControlInfo ProcessControl { get; set; }
        public List<WorkflowParticipantInfo> WorkflowParticipantControls { get; set; }
        public List<ProcessHistoryControlInfo> ProcessHistoryControls { get; set; }
        public WFLockType LockType { get; set; }
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TaskReleaseDateForLockedTasks { get; set; }
    }
}

/*
 * Flat result shape for one assigned task that mixes assignment fields (AssignmentId, AllowAction,
 * ReviewDate, TaskReleaseDate), process fields (ProcessId, DefName, TeamspaceId, SystemWorkflow),
 * activity settings (ScriptName, FormView, InternalTag, CommentRequirement) and the assignee's
 * first and last name. It has no mapping attributes, so the projecting query decides which source
 * fills each member.
 */
using System;

namespace MelriTro.DAL
{
    public class TaskProjection
    {
        public int AllowAction { get; set; }
        /// <summary>
        /// AllowTeamAddition, AllowReassignment and AllowReplacement have the bool type of ActDef's
        /// AllowAddTeam, AllowReassign and AllowReplace under other names, so a projection must
        /// assign them explicitly rather than by matching names.
        /// </summary>
        public bool AllowTeamAddition { get; set; }
        public bool AllowReassignment { get; set; }
        public bool AllowReplacement { get; set; }
        public string AssignedTo { get; set; }
        public byte CommentRequirement { get; set; }
        public string Comments { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        public Guid Id { get; set; }
        public Guid ListId { get; set; }
        public bool RequireReview { get; set; }
        public DateTime? ReviewDate { get; set; }
        public int StatusType { get; set; }
        public string Title { get; set; }
        public Guid UniqueId { get; set; }
        public string WorkflowLink { get; set; }

        public Guid UserId { get; set; }

        public Guid TenantId { get; set; }

        public Guid TeamspaceId { get; set; }

        public Guid AssignmentId { get; set; }

        public Guid ProcessId { get; set; }
        public string ScriptName { get; set; }

        public string DefName { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? AssignedDate { get; set; }

        public bool SystemWorkflow { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public byte AssignmentType { get; set; }

        public byte ProcessDataItemType { get; set; }
        public Guid SolutionLibraryId { get; set; }

        public Guid ComposerPkgId { get; set; }

        public bool HasExternalFile { get; set; }

        /// <summary>
        /// Contains Selected Html xml view
        /// </summary>
        public string DefaultViewName { get; set; }

        public Guid ProcDefId { get; set; }

        public String FormView { get; set; }

        public int InternalTag { get; set; }

        /// <summary>
        /// Nullable like WF_Assignment.TaskReleaseDate, so a task with no release date reads null.
        /// </summary>
        public DateTime? TaskReleaseDate { get; set; }
    }
}

/*
 * Entity Framework entity for one activity of a workflow definition, mapped to the WF_ActDef
 * table. It holds settings for assignment, approval, notifications, plugins, forms and email. Each
 * row belongs to a ProcDef: ProcDefID holds that definition's key, and WfProcDef is the virtual
 * navigation to the same row. Nullable members (byte?, int?, bool?) map to columns that accept
 * NULL, while the plain value types always need a value. StringLength caps both the column size
 * and the validated length.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_ActDef")]
    public class ActDef
    {  
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// The key is not database-generated, so code inserting an ActDef must give ID a distinct
        /// value before saving; EF sends whatever the property holds.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        /// <summary>
        /// The name follows EF's foreign-key convention of principal class name plus key name
        /// (ProcDef + ID), which lets EF pair it with WfProcDef and ProcDef.WFActivityDef.
        /// </summary>
        public Guid ProcDefID { get; set; }

        /// <summary>
        /// Same int type as TransDef.FromTag, TransDef.ToTag and WF_Assignment.InternalTag; none of
        /// these classes declares a navigation between them, so any link among them is by value
        /// only.
        /// </summary>
        public int InternalTag { get; set; }

        public string Description { get; set; }

        public int Duration { get; set; }

        public int SendDelay { get; set; }

        public byte? Type { get; set; }

        [StringLength(126)]
        public string Performer { get; set; }

        public bool isApproval { get; set; }

        public bool isTeam { get; set; }

        public byte? LoopType { get; set; }

        public string Condition { get; set; }

        /// <summary>
        /// A non-null int here, while WF_Assignment.BlockID is int?, so every activity row carries
        /// a value.
        /// </summary>
        public int BlockID { get; set; }

        public byte? ApprovalType { get; set; }

        /// <summary>
        /// Nullable, so the column can hold NULL, unlike the plain int settings such as Duration,
        /// SendDelay and Reminder, which default to 0.
        /// </summary>
        public int? VoteCount { get; set; }

        public int Reminder { get; set; }

        public string NotificationMessage { get; set; }

        [StringLength(80)]
        public string NotificationSubject { get; set; }

        public byte? Disposition { get; set; }

        [StringLength(250)]
        public string PluginName { get; set; }

        [StringLength(250)]
        public string PluginAssembly { get; set; }

        [StringLength(250)]
        public string PluginClass { get; set; }

        public bool? PluginMode { get; set; }

        public string PluginArgs { get; set; }

        public string Options { get; set; }

        [StringLength(256)]
        public string FormView { get; set; }

        public string HiddenFields { get; set; }

        public byte HiddenFieldType { get; set; }

        public bool AllowReassign { get; set; }

        public bool AllowAddTeam { get; set; }

        public bool AllowReplace { get; set; }

        public bool RequireReview { get; set; }

        public int DefaultPeriod { get; set; }

        public byte CommentRequirement { get; set; }

        public bool EMailEnable { get; set; }

        public byte EmailFormattingType { get; set; }

        public bool IncludeItem { get; set; }

        public bool LinkOption { get; set; }

        public bool UseFormQueue { get; set; }

        public bool MainPageLinkOption { get; set; }

        public bool AssignmentCompletionLinkOption { get; set; }

        public bool HistoryOption { get; set; }

        public string MainPageLinkText { get; set; }

        public string ItemLinkText { get; set; }

        public string AssignmentCompletionLinkText { get; set; }

        public string SetParms { get; set; }

        public string OverrideDurarion { get; set; }

        public string OverrideSendDelay { get; set; }

        public int OverdueReminderFrequency { get; set; }

        public bool SendReminderEmail { get; set; }

        public bool SendPastDueEmail { get; set; }

        public bool SendCancellationEmail { get; set; }

        public bool SendAssignmentEmail { get; set; }

        public bool AllowBulkApproval { get; set; }

        public bool SendDefaultApprovalEmail { get; set; }

        public byte LinkOrder { get; set; }

        [StringLength(7)]
        public string FormAttachmentFormat { get; set; }

        public string ItemLevelPermissions { get; set; }

        public byte ItemLevelPermissionsType { get; set; }

        public string PastDueEmailCC { get; set; }

        [StringLength(256)]
        public string ApproveDispText { get; set; }

        [StringLength(256)]
        public string RejectDispText { get; set; }

        public byte IncludeDataFile { get; set; }

        [StringLength(128)]
        public string RestrictAssignee { get; set; }

        [StringLength(260)]
        public string ScriptName { get; set; }

        /// <summary>
        /// Virtual so EF6 proxies can load the parent ProcDef on first access when lazy loading is
        /// on; otherwise it stays null unless the query includes it.
        /// </summary>
        public virtual ProcDef WfProcDef { get; set; }
    }
}

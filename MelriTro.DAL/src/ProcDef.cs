using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    /// <summary>
    /// Workflow definition holding its steps, transitions and performer definitions.
    /// </summary>
    [Table("WF_ProcDef")]
    public class ProcDef
    {
        /// <summary>
        /// Child collections start empty so the graph can be built in memory before it is saved.
        /// </summary>
        public ProcDef()
        {
            WFActivityDef = new HashSet<ActDef>();
            WFTransDef = new HashSet<TransDef>();
            WFPerformerDef = new HashSet<PerformerDef>();
        }

        /// <summary>
        /// The application supplies the key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        public Guid SolutionId { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// Required, up to 100 characters.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable in the table, while the projections expose it as a plain bool, so a query must
        /// turn null into a value.
        /// </summary>
        public bool? SystemWorkflow { get; set; }

        public string Description { get; set; }

        public int Version { get; set; }

        public byte Status { get; set; }

        public bool IsExcelWorkflow { get; set; }

        public int Duration { get; set; }

        public DateTime? CreationDate { get; set; }

        [StringLength(256)]
        public string Author { get; set; }

        public int LastActivityCount { get; set; }

        public Guid Context { get; set; }

        public string Design { get; set; }

        public string AssignText { get; set; }

        [StringLength(80)]
        public string AssignSubject { get; set; }

        public string DefaultApprovalText { get; set; }

        [StringLength(80)]
        public string DefaultApprovalSubject { get; set; }

        public string PastDueText { get; set; }

        [StringLength(80)]
        public string PastDueSubject { get; set; }

        public string CancellationText { get; set; }

        [StringLength(80)]
        public string CancellationSubject { get; set; }

        public string ReminderText { get; set; }

        [StringLength(80)]
        public string ReminderSubject { get; set; }

        public string ExceptionText { get; set; }

        [StringLength(80)]
        public string ExceptionSubject { get; set; }

        /// <summary>
        /// Capped at 2000 characters.
        /// </summary>
        [StringLength(2000)]
        public string DocOrForm { get; set; }

        /// <summary>
        /// Capped at 129 characters.
        /// </summary>
        [StringLength(129)]
        public string ContextPath { get; set; }

        public byte ProcessType { get; set; }

        public byte AssignStyle { get; set; }

        public string GroupName { get; set; }

        public bool EMailEnable { get; set; }

        public bool SignatureEnabled { get; set; }

        public bool ChallengeOnApproval { get; set; }

        public bool AssignByEmail { get; set; }

        public byte EngineVersion { get; set; }

        [StringLength(256)]
        public string OverrideDuration { get; set; }

        public string WorkflowGraphicPackage { get; set; }

        public bool AutoLaunchOnCreate { get; set; }

        public bool AutoLaunchOnEdit { get; set; }

        public bool AutoLaunchOnCheckIn { get; set; }

        public string AutoLaunchOnEditColumns { get; set; }

        public string AutoAttachedDocumentSite { get; set; }

        public string AutoAttachedDocumentList { get; set; }

        public Guid CreatedBy { get; set; }

        [StringLength(200)]
        public string LinkedDataFileList { get; set; }

        public string LinkedDataFileSyncColumns { get; set; }

        /// <summary>
        /// Contains the customized assignment completion buttons.
        /// NULL    - Default Buttons [for existing workflows]
        /// 1 - Assignment Completion Buttons Approve, Reject
        /// 2 - Assignment Completion Buttons Complete
        /// 3 - Assignment Completion Buttons Other
        /// 4 - Assignment Completion Buttons Custom
        /// </summary>
        [StringLength(25)]
        public string AssignmentCompletionButtons { get; set; }

        /// <summary>
        /// Contains the customized Process Start Buttons
        /// NULL	-	Default Buttons [for existing workflows]
        /// 1 - Process Start Buttons Start
        /// 2 - Process Start Buttons Submit
        /// 3 - Process Start Buttons Other
        /// 4 - Process Start Buttons Custom
        /// </summary>
        [StringLength(25)]
        public string ProcessStartButtons { get; set; }

        /// <summary>
        /// Contains the Default Buttons for Form
        /// Default Buttons – Edit, Submit, Save, Cancel
        /// Category 1 - Edit
        /// Category 2   - Email, Print, Cancel
        /// Category 3     - Edit, Print, Cancel
        /// Category 4   - Custom
        /// </summary>
        public string FormDefaultButtons { get; set; }

        /// <summary>
        /// Held as a string of up to 100 characters, not as a Guid.
        /// </summary>
        [StringLength(100)]
        public string WebApplicationGuid { get; set; }

        /// <summary>
        /// EF maps these three collections through the ProcDefID and WfProcDef pairs on the child
        /// types.
        /// </summary>
        public virtual ICollection<ActDef> WFActivityDef { get; set; }

        public virtual ICollection<TransDef> WFTransDef { get; set; }

        public virtual ICollection<PerformerDef> WFPerformerDef { get; set; }

        /// <summary>
        /// Navigation for CreatedBy; the User type is declared elsewhere.
        /// </summary>
        public virtual User CreatedByUser { get; set; }

        public Guid? LibraryId { get; set; }

        ///// <summary>
        ///// Allows Users to permit/restrict predefined process to utilize Pre Process Sharepoint Field Customization
        ///// </summary>
        public bool HasZenteVexPreProcessView { get; set; }

        /// <summary>
        /// Allows Users to permit/restrict predefined process to utilize Resubmit Sharepoint Field Customization
        /// </summary>
        public bool HasZenteVexResubmitView { get; set; }

        /// <summary>
        /// Allows Users to permit/restrict predefined process to utilize Process Status Sharepoint Field Customization
        /// </summary>
        public bool HasZenteVexProcessStatusView { get; set; }

        /// <summary>
        /// Allows Users to permit/restrict predefined process to utilize Post Process Sharepoint Field Customization
        /// </summary>
        public bool HasZenteVexPostProcessView { get; set; }

        /// <summary>
        /// Contains Selected Html xml view
        /// </summary>
        public string DefaultViewName { get; set; }

    }
}

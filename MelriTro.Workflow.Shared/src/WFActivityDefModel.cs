/*
 * Plain data models for a workflow engine: process definitions with their activity, transition and
 * performer definitions, and running processes with their assignments and performers. Definitions
 * and instances link both ways, with children such as activity, transition and performer
 * definitions holding their parent's Guid plus an object reference back, and parents holding
 * collections of children. Data-annotation attributes set maximum string lengths, required fields
 * and row-version markers for validation and persistence. The main logic sits in the performer
 * definition, which converts its Options text to and from a key/value table through an
 * XML-serialized ArrayList of pairs. It also derives a repeatable identifier by hashing its name
 * with its process definition's Guid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace MelriTro.Workflow.Shared
{
    public class WFActivityDefModel
    {
        /// <summary>
        /// StringLength caps are checked by DataAnnotations validation, and properties without the
        /// attribute get no length limit from these models.
        /// </summary>
        [StringLength(100)]
        public string Name { get; set; }
        public Guid ID { get; set; }
        public bool isEMailApprovalEnabled { get; set; }
        /// <summary>
        /// Guid of the owning process definition; WfProcDef at the end of the class is the matching
        /// object reference, and nothing here keeps the two in step.
        /// </summary>
        public Guid ProcDefID { get; set; }

        public int InternalTag { get; set; }

        public string Description { get; set; }

        public int Duration { get; set; }

        public int SendDelay { get; set; }

        public WFActivityType Type { get; set; }

        [StringLength(126)]
        public string Performer { get; set; }

        public bool isApproval { get; set; }

        public bool isTeam { get; set; }

        /// <summary>
        /// Nullable, so null means no loop type was given, distinct from every enum member;
        /// ApprovalType and VoteCount below work the same way.
        /// </summary>
        public LoopType? LoopType { get; set; }

        public string Condition { get; set; }

        public int BlockID { get; set; }

        public ApprovalType? ApprovalType { get; set; }

        public int? VoteCount { get; set; }

        public int Reminder { get; set; }

        public string NotificationMessage { get; set; }

        [StringLength(80)]
        public string NotificationSubject { get; set; }

        public DispositionType Disposition { get; set; }

        [StringLength(250)]
        public string PluginName { get; set; }

        [StringLength(250)]
        public string PluginAssembly { get; set; }

        [StringLength(250)]
        public string PluginClass { get; set; }

        public bool PluginMode { get; set; }

        public string PluginArgs { get; set; }

        public string Options { get; set; }

        [StringLength(256)]
        public string FormView { get; set; }

        public string HiddenFields { get; set; }

        public WFHiddenFieldType HiddenFieldType { get; set; }

        public bool AllowReassign { get; set; }

        public bool AllowAddTeam { get; set; }

        public bool AllowReplace { get; set; }

        public bool RequireReview { get; set; }

        public int DefaultPeriod { get; set; }

        public WFCommentType CommentRequirement { get; set; }

        public WFEmailFormattingType EmailFormattingType { get; set; }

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

       

        public WFLinkOrder LinkOrder { get; set; }

        /// <summary>
        /// At most 7 characters under validation.
        /// </summary>
        [StringLength(7)]
        public string FormAttachmentFormat { get; set; }

        public string ItemLevelPermissions { get; set; }

        public WFItemLevelPermissionsType ItemLevelPermissionsType { get; set; }

        public string PastDueEmailCC { get; set; }

        [StringLength(256)]
        public string ApproveDispText { get; set; }

        [StringLength(256)]
        public string RejectDispText { get; set; }

        public EmailDataFile IncludeDataFile { get; set; }

        [StringLength(128)]
        public string RestrictAssignee { get; set; }

        [StringLength(260)]
        public string ScriptName { get; set; }

        /// <summary>
        /// Back reference to the owning definition, paired with ProcDefID above.
        /// </summary>
        public WFProcDefModel WfProcDef { get; set; }

        public Boolean LinkToDataFile { get; set; }

        public Boolean AttachamentAsDataFile { get; set; }
    }





    public class WFAssignmentModel
    {
        /// <summary>
        /// Unlike most Guid keys in these models, ID and ProcessId are nullable, so an assignment
        /// object can hold neither yet.
        /// </summary>
        public Guid? ID { get; set; }
        public Guid? ProcessId { get; set; }

        public int InternalTag { get; set; }

        public SVDateTime svDT { get; set; }
        public WFEmailFormattingType EmailFormattingType { get; set; }

        /// <summary>
        /// All four dates are nullable, so each can be left unset independently of the others.
        /// </summary>
        public DateTime? AssignedDate { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? ReviewDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public WFAssignmentState Status { get; set; }

        [StringLength(256)]
        public string Actor { get; set; }

        public string Note { get; set; }

        public int History { get; set; }

        public int BlockID { get; set; }

        public int ReminderNotified { get; set; }

        public int LateNotified { get; set; }

        public Guid SeqNo { get; set; }

        /// <summary>
        /// [Timestamp] marks this byte array as a row-version value for optimistic concurrency
        /// checks by data layers that honor the attribute.
        /// </summary>
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        public bool AutoApproved { get; set; }

        [StringLength(256)]
        public string Disposition { get; set; }

        public WFAllowAction AllowAction { get; set; }

        public DateTime? TaskReleaseDate { get; set; }

        /// <summary>
        /// Owning process object, paired with the ProcessId Guid above.
        /// </summary>
        public WFProcessModel WFProcess { get; set; }
    }





    public class WFPerformerDefModel
    {
        public Guid ID { get; set; }
        public Guid ProcDefID { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        [StringLength(256)]
        public string Description { get; set; }

        public WFPerformerType Type { get; set; }

        public byte Team { get; set; }

        [StringLength(50)]
        public string RoleID { get; set; }

        [StringLength(50)]
        public string UserID { get; set; }

        [StringLength(50)]
        public string TaskID { get; set; }

        public bool SelfIncluded { get; set; }

        [StringLength(256)]
        public string RoleResolution { get; set; }

        public string RoleResolutionArguments { get; set; }

        public WFLockType LockingType { get; set; }

        /// <summary>
        /// Nullable duration, with its unit held as text of at most 10 characters in
        /// LockDurationUnit.
        /// </summary>
        public int? LockDuration { get; set; }

        [StringLength(10)]
        public string LockDurationUnit { get; set; }

        public WFProcDefModel WfProcDef { get; set; }

        /// <summary>
        /// Raw XML text of the options, converted to and from a table by GetOptionsHashtable and
        /// SetOptionsHashtable.
        /// </summary>
        public string Options { get; set; }

        /// <summary>
        /// Neither GetOptionsHashtable nor SetOptionsHashtable reads or writes this property, since
        /// both work on Options directly, so callers must store a table here themselves.
        /// </summary>
        public System.Collections.Hashtable OptionsHashtable { get; set; }


        /// <summary>
        /// Convert Options xml string in Hashtable contain Name, Value pair-Comment
        /// </summary>
        /// <returns></returns>
        public System.Collections.Hashtable GetOptionsHashtable()
        {
            //Now populate hashtable with xml parsing performed here
            System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
            // Null or empty Options skip parsing, so the result then holds only the IncludeSelf
            // entry.
            if (Options != null && Options.Length > 0)
            {
                System.IO.StringReader sr = new System.IO.StringReader(Options);
                // Expects the XML that SetOptionsHashtable writes: one serialized ArrayList whose
                // items alternate key, value.
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ArrayList));

                System.Collections.ArrayList arrData = (System.Collections.ArrayList)xs.Deserialize(sr);
                // Items are read in pairs, for example ["Mode","A","Limit","5"] gives Mode=A and
                // Limit=5, so the stored list needs an even item count.
                for (int i = 0; i < arrData.Count; i += 2)
                {
                    // Indexer assignment lets a later duplicate key replace an earlier one instead
                    // of throwing as Hashtable.Add would.
                    hashTable[arrData[i]] = arrData[i + 1];
                }
            }

            // Written after parsing, so it overrides any IncludeSelf stored in Options;
            // bool.ToString gives "True" or "False", lowered here to "true" or "false".
            hashTable["IncludeSelf"] = SelfIncluded.ToString().ToLower();

            return hashTable;
        }

        /// <summary>
        /// Serialize Options hashtable in xml string.
        /// </summary>
        /// <param name="theTable"></param>
        public void SetOptionsHashtable(System.Collections.Hashtable theTable)
        {
            //convert Hashtable to xml-string and assign to Options property.
            if (theTable != null)
            {
                // Flattens the table into alternating key, value items, the shape
                // GetOptionsHashtable reads back.
                System.Collections.ArrayList arrData = new System.Collections.ArrayList();
                // The foreach casts each key to string, so a non-string key throws
                // InvalidCastException; Hashtable key order is unspecified, so equal tables may
                // serialize with items in different order.
                foreach (string key in theTable.Keys)
                {
                    arrData.Add(key);
                    arrData.Add(theTable[key]);
                }
                System.Xml.Serialization.XmlSerializer xsPerf = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ArrayList));
                System.IO.StringWriter sw = new System.IO.StringWriter();
                xsPerf.Serialize(sw, arrData);
                sw.Close();

                // A null table leaves Options unchanged and an empty table stores an empty list; a
                // table taken from GetOptionsHashtable also saves its IncludeSelf entry into
                // Options.
                this.Options = sw.ToString();
            }
        }

        /// <summary>
        /// Created base64 encode string for its creator and GUID. 
        /// It will always create same unique string for same creator name and GUID.
        /// </summary>
        /// <returns></returns>
        public string GetUniqueIdentifier()
        {
            // Hashes WfProcDef.ID rather than ProcDefID, so WfProcDef must be set or this throws
            // NullReferenceException.
            return GetUniqueIdentifier(this.Name, this.WfProcDef.ID);
        }
        /// <summary>
        /// Created Base64 encode cryptography string for its creator and GUID
        /// </summary>
        /// <param name="theName"></param>
        /// <param name="theProcessDefId"></param>
        /// <returns></returns>
        private string GetUniqueIdentifier(string theName, Guid theProcessDefId)
        {
            // Name and Guid are joined with no separator; Guid.ToString gives the 36-character
            // hyphenated form, and a null name concatenates as empty, so null and "" give the same
            // identifier.
            byte[] encodedByteString = System.Text.Encoding.UTF8.GetBytes(theName + theProcessDefId.ToString());
            // Create an crypto object for generating a hash.

            System.Security.Cryptography.MD5 md5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();

            // Compute the hash.
            byte[] hash = md5.ComputeHash(encodedByteString);
            // MD5 yields 16 bytes, which Base64 encodes as 24 characters ending in "=="; the same
            // name and Guid always produce the same hash.
            string returnhash = Convert.ToBase64String(hash);
            // Callers receive this helper's output, not the raw Base64, so identifiers must be
            // compared against values made by this same method.
            returnhash = SVCoreUtility.HtmlizeBase64(returnhash);

            return returnhash;
        }
    }





    public class WFPerformerModel
    {
        public Guid ID { get; set; }

        public Guid ProcId { get; set; }

        public Guid OriginalProcId { get; set; }

        [StringLength(128)]
        public string Name { get; set; }

        [StringLength(128)]
        public string Email { get; set; }

        public Guid UserId { get; set; }

        [StringLength(128)]
        public string FullName { get; set; }

        [StringLength(128)]
        public string PerformerDefName { get; set; }

        [StringLength(128)]
        public string LookupKey { get; set; }

        public WFProcessModel WFProcess { get; set; }

        /// <summary>
        /// Leaves every Guid at Guid.Empty and every string null.
        /// </summary>
        public WFPerformerModel() { }

        public WFPerformerModel(Guid theProcessId, string thePerformerDefName, string theName, Guid UserId,
            string theEmail, string theFullName, string theKey)
        {
            this.ProcId = theProcessId;
            this.PerformerDefName = thePerformerDefName;
            this.Name = theName;
            this.Email = theEmail;
            this.FullName = theFullName;
            this.LookupKey = theKey;
            // The parameter UserId shares the property's name, so this. is needed to assign the
            // property rather than the parameter to itself.
            this.UserId = UserId;
            // OriginalProcId starts equal to ProcId; ID is never set by this constructor and stays
            // Guid.Empty.
            this.OriginalProcId = theProcessId;
        }
    }

    public class InsertUpdatePerformerData
    {
        /// <summary>
        /// Performers grouped by the change to apply to them; nothing here initializes the three
        /// lists, so each is null until assigned.
        /// </summary>
        public List<WFPerformerModel> addUsers { get; set; }

        public List<WFPerformerModel> deleteUsers { get; set; }

        public List<WFPerformerModel> updateUsers { get; set; }
    }





    public class WFProcDefModel
    {
        public Guid ID { get; set; }

        public Guid SolutionId { get; set; }

        public Guid TenantId { get; set; }

        public SVDateTime svDT { get; set; }

        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a definition can leave this unset rather than true or false.
        /// </summary>
        public bool? SystemWorkflow { get; set; }

        public string Description { get; set; }

        public int Version { get; set; }

        public WFDefinitionState Status { get; set; }

        public int Duration { get; set; }

        public DateTime? CreationDate { get; set; }

        [StringLength(256)]
        public string Author { get; set; }

        public int LastActivityCount { get; set; }

        [StringLength(100)]
        public string Context { get; set; }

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

        [StringLength(2000)]
        public string DocOrForm { get; set; }

        [StringLength(129)]
        public string ContextPath { get; set; }

        public bool IsExcelWorkflow { get; set; }

        public WFDefinitionType ProcessType { get; set; }

        public WFAssignmentStyle AssignStyle { get; set; }

        public string GroupName { get; set; }

        public bool EMailEnable { get; set; }

        public bool SignatureEnabled { get; set; }

        public bool ChallengeOnApproval { get; set; }

        public bool AssignByEmail { get; set; }
        
        /// <summary>
        /// A byte, so the value is limited to 0 through 255.
        /// </summary>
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

        public Guid CreatedBy{ get; set; }

        [StringLength(200)]
        public string LinkedDataFileList { get; set; }

        public string LinkedDataFileSyncColumns { get; set; }

        [StringLength(25)]
        public string AssignmentCompletionButtons { get; set; }

        [StringLength(25)]
        public string ProcessStartButtons { get; set; }

        public string FormDefaultButtons { get; set; }

        [StringLength(100)]
        public string WebApplicationGuid { get; set; }

        /// <summary>
        /// Child definitions, each holding this definition's ID in ProcDefID and a WfProcDef back
        /// reference; none of the three collections is created here, so each is null until
        /// assigned.
        /// </summary>
        public ICollection<WFActivityDefModel> WFActivityDef { get; set; }
        public ICollection<WFTransDefModel> WFTransDef { get; set; }
        public ICollection<WFPerformerDefModel> WFPerformerDef { get; set; }

        public Guid? LibraryId { get; set; }

        public bool HasZenteVexPreProcessView { get; set; }

        public bool HasZenteVexResubmitView { get; set; }

        public bool HasZenteVexProcessStatusView { get; set; }

        public bool HasZenteVexPostProcessView { get; set; }

        public string DefaultViewName { get; set; }

    }





    public class WFProcessModel
    {
        public Guid ID { get; set; }
        public Guid DefId { get; set; }

        public Guid TenantId { get; set; }

        public Guid TeamspaceId { get; set; }

        public SVDateTime svDt { get; set; }

        [Required]
        [StringLength(512)]
        public string Name { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string DefName { get; set; }

        public MelriTro.SharedInfra.Constant.ProcessDataItemType ProcessDataItemType { get; set; }

        [StringLength(512)]
        public string Originator { get; set; }

        public DateTime? CompletionDate { get; set; }

        public WFProcessState Status { get; set; }

        public Guid SolutionId_LibraryId { get; set; }

        public Guid DataFileId { get; set; }

        [StringLength(256)]
        public string LastApprover { get; set; }

        [Timestamp]
        public byte[] TimeStamp { get; set; }

        public Guid SeqNo { get; set; }

        public string MiscInfo { get; set; }

        public string FullPath { get; set; }

        public byte[] Salt { get; set; }

        [StringLength(28)]
        public string Signature { get; set; }

        /// <summary>
        /// Nullable, so a process can have no parent process; ParentAssignmentId below is nullable
        /// the same way.
        /// </summary>
        public Guid? ParentProcessId { get; set; }

        public int ParentNodeIntTag { get; set; }

        [StringLength(256)]
        public string InheritanceLabel { get; set; }

        public short Inactive { get; set; }

        public string Note { get; set; }

        [StringLength(3)]
        public string IsForced { get; set; }

        public string TaskItemTitle { get; set; }

        public Guid SolutionLibraryId { get; set; }

        [StringLength(256)]
        public string ItemXml { get; set; }

        public int ArchivalStatus { get; set; }

        public Guid LibraryId { get; set; }

        /// <summary>
        /// Three separate assignment collections of the same element type; none is initialized
        /// here.
        /// </summary>
        public ICollection<WFAssignmentModel> _WFAssignment { get; set; }

        public ICollection<WFAssignmentModel> WFAssignment { get; set; }

        public ICollection<WFAssignmentModel> WFAssignmentHistory { get; set; }

        public ICollection<WFPerformerModel> WFPerformer { get; set; }


        /// <summary>
        /// Definition object for this process, alongside the DefId Guid above.
        /// </summary>
        public WFProcDefModel WFProcDefModel { get; set; }

        public IWFVariables IVariablesImpl { get; set; }

        public IWFDisposition IDispositionImpl { get; set; }

        public Guid? ParentAssignmentId { get; set; }

        public WFProcessSubState SubStatus { get; set; }
    }





    public class WFTransDefModel
    {
        public Guid ID { get; set; }
        public Guid ProcDefID { get; set; }

        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// FromTag and ToTag are int tags, the same type as WFActivityDefModel.InternalTag.
        /// </summary>
        public int FromTag { get; set; }

        public int ToTag { get; set; }

        public string Condition { get; set; }

        /// <summary>
        /// Back reference to the owning definition, paired with ProcDefID above.
        /// </summary>
        public WFProcDefModel WfProcDef { get; set; }
    }
}

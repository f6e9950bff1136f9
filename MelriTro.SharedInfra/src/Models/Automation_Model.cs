/*
 * Defines request and response shapes for workflow automation: solutions and their data-file
 * libraries, process and assignment history, task completion and reassignment, plug-in server
 * configurations, task lists and schema validation requests. Process history nests recursively:
 * each ProcessHistoryModel can hold its child processes and its assignments. Those lists are
 * excluded from storage mapping, so the code that loads a process must fill them. The three
 * configuration models keep XML metadata as a string and also expose a parsed XElement view of
 * that same string, so both properties share one piece of state.
 */
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Constant;
using System.Collections.Generic;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.SharedInfra.Models
{
    public class ExcelSolutionModel
    {
        public string DataFileLibraryName { get; set; }
        public Guid SolutionId { get; set; }
        public string SolutionName { get; set; }
        /// <summary>
        /// The key is the library id, not the solution id, so a solution with several data-file
        /// libraries appears as several rows.
        /// </summary>
        [Key]
        public Guid DataFileLibraryId { get; set; }
    }

    /// <summary>
    /// Adds the file body as a string alongside what FormFile already carries.
    /// </summary>
    public class FormFileStringData:FormFile
    {
        public string FileContentInString { get; set; }
    }

    /// <summary>
    /// Query key made of a store id and a file id, plus one flag.
    /// </summary>
    public class ProcessHistoryByFileId
    {
        public Guid StoreId { get; set; }
        public Guid FileId { get; set; }
        public bool IncludeChild { get; set; }
    }

    public class ProcessHistoryModel
    {
        public Guid Id { get; set; }
        public Guid DataFileId { get; set; }
        public Guid StoreId { get; set; }
        public Guid LibraryId { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public DateTime? DueDate { get; set; }
        public byte Type { get; set; }
        public string TaskItemTitle { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }
        public bool SystemWorkflow { get; set; }
        /// <summary>
        /// This property cannot be null, so when no parent is set it holds Guid.Empty.
        /// </summary>
        public Guid ParentProcessId { get; set; }
        /// <summary>
        /// ChildCount, Assignments and ChildProcesses are excluded from Entity Framework mapping,
        /// so a loaded row has 0 and null in them until code fills them.
        /// </summary>
        [NotMapped]
        public int ChildCount { get; set; }
        public int? ElapsedTime { get; set; }
        public Guid? ParentAssignmentId { get; set; }
        [NotMapped]
        public List<AssignmentHistoryModel> Assignments { get; set; }
        [NotMapped]           
        public List<ProcessHistoryModel> ChildProcesses { get; set; }
    }

    public class AssignmentHistoryModel
    {
        public Guid Id { get; set; }
        public string Assignee { get; set; }
        public string AssigneeUserName { get; set; }
        public string ActivityName { get; set; }
        public DateTime? AssignedDate { get; set; }
        public DateTime? ReviewDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public int Status { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// LockedTask and LockedByUser are not mapped to storage, so after a load they read false
        /// and null until set.
        /// </summary>
        [NotMapped]
        public bool LockedTask { get; set; }
        [NotMapped]
        public string LockedByUser { get; set; }
        public ProcessDueStatus AssignmentDueStatus { get; set; }
        public string PluginName { get; set; }
        public byte AssignmentType { get; set; }
        public int LoopOwner { get; set; }
        public int AssignmentTag { get; set; }
        public int LoopIteration { get; set; }
    }

    /// <summary>
    /// Request to move one assignment to another actor, with an optional note.
    /// </summary>
    public class ReassignTask
    {
        [Required(ErrorMessage = "Assignment Id is required")]
        public Guid AssignmentId;
        [Required(ErrorMessage = "ActorId Id is required")]
        public Guid ActorId;
        public string Note;
    }

    public class CompleteTaskModel
    {
        /// <summary>
        /// This property accepts only the AssignmentId GUID.
        /// The back end will derive all the other information (solutionId, taskId).
        /// </summary>
        [Required]
        public Guid AssignmentId { get; set; }
        /// <summary>
        /// This property, if it comes, must contain the content of the uploaded file
        /// to be submitted by the complete task operation.
        /// </summary>
        public byte[] FileContent { get; set; }
        [Required]
        public Decision Decision { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// The ValidateCompleteTask attribute checks FileMetaData; as a JObject it accepts any JSON
        /// object shape.
        /// </summary>
        [ValidateCompleteTask]
        public JObject FileMetaData { get; set; }
    }


    /// <summary>
    /// Request to deploy a solution under a deployment profile. Both names fail validation when
    /// null, empty or whitespace, while LibraryId and SolutionId may be left null.
    /// </summary>
    public class SolutionModel
    {
        [Required]
        public string SolutionName { get; set; }

        [Required]
        public string DeploymentProfile { get; set; }
        public bool ForceUpdateNT { get; set; }
        public bool republishScripts { get; set; }
        public Guid? LibraryId { get; set; }
        public Guid? SolutionId { get; set; }
        public LibraryType WorkflowType { get; set; }
    }

    /// <summary>
    /// Full plug-in server configuration record. It differs from PluginModel only in the Required
    /// check on Name and the extra ASyncAllowed flag.
    /// </summary>
    public class ServerConfigurationModel
    {
        public Guid TenantId { get; set; }
        [Required]
        public String Name { get; set; }
        public String ClsId { get; set; }
        public String Assembly { get; set; }
        public String Class { get; set; }
        public String ParamNames { get; set; }
        public String ValidatorClass { get; set; }
        public String ValidatorArguments { get; set; }
        public String Variants { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// Computed view over MetaData: each read parses the string again. Edits to the returned
        /// XElement are therefore lost unless it is assigned back, and a null or malformed MetaData
        /// makes the read throw. Setting the property serializes the element into MetaData.
        /// </summary>
        public XElement XmlMetaData
        {
            get { return XElement.Parse(MetaData); }
            set { MetaData = value.ToString(); }
        }
        /// <summary>
        /// Parameters is stored on its own and is not derived from the metadata.
        /// </summary>
        public IEnumerable<XElement> Parameters { get; set; }

        public String MetaData { get; set; }
        public String HelpLink { get; set; }
        public MelriTro.DAL.ServerConfigurationStatus Status { get; set; }
        public MelriTro.DAL.ServerConfigurationType Type { get; set; }
        public Boolean ASyncAllowed { get; set; }
    }

    /// <summary>
    /// Same shape as ServerConfigurationModel, without validation on Name and without ASyncAllowed.
    /// </summary>
    public class PluginModel
    {
        public Guid TenantId { get; set; }
        public String Name { get; set; }
        public String ClsId { get; set; }
        public String Assembly { get; set; }
        public String Class { get; set; }
        public String ParamNames { get; set; }
        public String ValidatorClass { get; set; }
        public String ValidatorArguments { get; set; }
        public String Variants { get; set; }
        public String Description { get; set; }
        public XElement XmlMetaData
        {
            get { return XElement.Parse(MetaData); }
            set { MetaData = value.ToString(); }
        }
        public IEnumerable<XElement> Parameters { get; set; }

        public String MetaData { get; set; }
        public String HelpLink { get; set; }
        public MelriTro.DAL.ServerConfigurationStatus Status { get; set; }
        public MelriTro.DAL.ServerConfigurationType Type { get; set; }
    }

    /// <summary>
    /// The fields of a plug-in configuration a caller may change: its name and XML metadata.
    /// </summary>
    public class WFServerConfigurationModelPut
    {
        /// <summary>
        /// Key of the configuration to update; WFServerConfigurationModel inherits it.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        [Required]
        public String Name { get; set; }

        public String MetaData { get; set; }

        /// <summary>
        /// Parsed from MetaData on every read; setting it overwrites MetaData.
        /// </summary>
        public XElement XmlMetaData
        {
            get { return XElement.Parse(MetaData); }
            set { MetaData = value.ToString(); }
        }
    }

    /// <summary>
    /// Read shape: the updatable fields plus tenant, status and type. TenantId may be null here,
    /// unlike in PluginModel.
    /// </summary>
    public class WFServerConfigurationModel : WFServerConfigurationModelPut
    {
        public Guid? TenantId { get; set; }
        public MelriTro.DAL.ServerConfigurationStatus Status { get; set; }
        public MelriTro.DAL.ServerConfigurationType Type { get; set; }
    }

    /// <summary>
    /// Describes one swimlane: its name, whether it takes several users, and its assignees.
    /// </summary>
    public class SwimlaneListModel
    {
        public string name;
        public bool multiUser;
        public List<MelriTro.DAL.WFPerformerProjection> assignees { get; set; }
    }

    /// <summary>
    /// Pairs a task list with a separate total count and a query string for continuing the listing.
    /// TotalCount is not derived from TaskList, so it can differ from TaskList.Count.
    /// </summary>
    public class TaskCollectionDC
    {
        public int TotalCount { get; set; }
        public List<TaskModel> TaskList { get; set; }
        public string nextQueryString { get; set; }
    }

    /// <summary>
    /// Flat task row that combines assignment, file, process and form-view details. Several flags
    /// and codes are kept as raw bytes or ints rather than enums, while TaskDueStatus is typed.
    /// </summary>
    public class TaskModel
    {
        public int AllowAction { get; set; }
        public bool AllowTeamAddition { get; set; }
        public bool AllowReassignment { get; set; }
        public bool AllowReplacement { get; set; }
        public string AssignedTo { get; set; }
        public byte CommentRequirement { get; set; }
        public string Comments { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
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
        public Guid ProcessId { get; set; }
        public string ScriptName { get; set; }
        public string DefName { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? AssignedDate { get; set; }
        public byte AssignmentType { get; set; }
        public byte ProcessDataItemType { get; set; }
        public bool SystemWorkflow { get; set; }
        public Guid SolutionLibraryId { get; set; }
        public bool HasExternalFile { get; set; }
        public string DefaultViewName { get; set; }
        public Guid ComposerPkgId { get; set; }
        public Guid ProcDefId { get; set; }
        public string FormView { get; set; }
        public TaskDueStatus TaskDueStatus { get; set; }
        public int InternalTag { get; set; }
        public bool IsTaskLocked { get; set; }
    }

    /// <summary>
    /// Adds tenant, teamspace and user ids and an IsLatest flag to TaskModel, so one row can be
    /// scoped to a user within a teamspace.
    /// </summary>
    public class CustomTaskModel : TaskModel
    {
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid UserId { get; set; }
        public bool IsLatest { get; set; }
    }

    //wfserver schema validation request
    public class ValidateSolutionRequest
    {
        /// <summary>
        /// wfXML carries workflow XML as a string and validations carries a list of string-keyed
        /// maps. Both are public fields with their own Required messages.
        /// </summary>
        [Required(ErrorMessage = "wfXML is required")]
        public string wfXML;
        [Required(ErrorMessage = "validations is required")]
        public List<Dictionary<string, string>> validations;
    }
}    

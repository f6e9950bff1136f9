/*
 * Workflow and form shapes built around two inheritance lines. FormTileModel holds what a form
 * tile shows, and DraftSolutionModel and FormSolutionModel extend it with draft and process
 * definition ids. FormProcessRequestModel carries an item, comments and participants, and
 * FormProcessStartModel adds the library, list and process definition needed to start one. The
 * remaining classes carry attachments, deploy mappings, view flags, default values and graph data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models.WF
{
    public class FormElementPromotionInfo
    {
        public string NodeName { get; set; }
        public string PromotedName { get; set; }
        public string PromotionFunction { get; set; }
        public string NodeType { get; set; }
    }
    public class GraphSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// Holds the whole file in memory as a byte array, tied to its control, row and binding.
    /// </summary>
    public class FormAttachmentFile
    {
        public string Binding { get; set; }
        public string ControlId { get; set; }
        public string RowId { get; set; }
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
        public string AssignmentId { get; set; }
    }

    public class DeployResult
    {
        public Guid PackageResultId { get; set; }
        /// <summary>
        /// ServiceIdMapping keeps ServiceId as a string, unlike the Guid service ids elsewhere, so
        /// it must be parsed before being compared with them.
        /// </summary>
        public List<ServiceIdMapping> MappingResult { get; set; }
    }

    public class DraftSolutionModel : FormTileModel
    {
        public Guid Id { get; set; }
        public Guid DataItemId { get; set; }
        public bool HasValidProcDefVersion { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid ProcDefId { get; set; }
    }

    public class FormProcessRequestModel
    {
        public Guid ItemId { get; set; }
        public string ItemTitle { get; set; }
        public string Comments { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// A JToken holds any JSON value, such as an object or array, so readers must check its
        /// type before reading from it.
        /// </summary>
        public JToken ParticipantsInfo { get; set; }
    }

    public class FormProcessStartModel : FormProcessRequestModel
    {
        public Guid SolutionLibraryId { get; set; }
        public Guid ListId { get; set; }
        public Guid ProcDefId { get; set; }
    }

    /// <summary>
    /// CreationDate is nullable, so a tile with no creation date is null rather than
    /// DateTime.MinValue.
    /// </summary>
    public class FormTileModel
    {
        public string Name { get; set; }
        public Guid ComposerPkgId { get; set; }
        public string Description { get; set; }
        public DateTime? CreationDate { get; set; }
        public bool HasZenteVexPreProcessView { get; set; }
        public string DefaultViewName { get; set; }
        public Guid SolutionId { get; set; }
        public bool HasExternalFile { get; set; }
        public Guid LibraryId { get; set; }
    }

    public class RuntimePPFDefaultValues
    {
        public string RuntimeId { get; set; }
        /// <summary>
        /// Typed object, so it can hold any value.
        /// </summary>
        public object value { get; set; }
    }

    public class ServiceIdMapping
    {
        public string ServiceId { get; set; }
        public string MappingName { get; set; }
    }

    public class SolutionViewsInfo
    {
        public bool HasZenteVexPreProcessView { get; set; }
        public bool HasZenteVexResubmitView { get; set; }
        public bool HasZenteVexProcessStatusView { get; set; }
        public bool HasZenteVexPostProcessView { get; set; }
        public string DefaultViewName { get; set; }
    }

    /// <summary>
    /// ProcDefId is the key, so each process definition gives one solution row.
    /// </summary>
    public class FormSolutionModel : FormTileModel
    {
        [Key]
        public Guid ProcDefId { get; set; }
        public bool Favorite { get; set; }
    }

    public class WFGraphData
    {
        /// <summary>
        /// Property names are lower camel case, so with Newtonsoft.Json's default settings they
        /// appear unchanged in the JSON.
        /// </summary>
        public string ownerId { get; set; }
        public string graphName { get; set; }
        public string parentName { get; set; }
        public string dataURL { get; set; }
        public GraphSize dataSize { get; set; }
    }

}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Model;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Raw script bytes keyed by Id, sent apart from the metadata.
    /// </summary>
    public class ScriptBlob
    {
        /// <summary>
        /// Id identifies the record these bytes belong to.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Holds the whole file in memory; null means the bytes were not loaded.
        /// </summary>
        public byte[] FileContent { get; set; }
    }
    /// <summary>
    /// Gathers a script with its linked templates, documents and inputs; any collection may be
    /// empty when there is nothing linked.
    /// </summary>
    public class ScriptProjection
    {
        /// <summary>
        /// Gets or sets the script information.
        /// </summary>
        /// <value>
        /// The script information.
        /// </value>
        public List<ScriptFileInfo> ScriptInfo { get; set; }

        /// <summary>
        /// Gets or sets the script files.
        /// </summary>
        /// <value>
        /// The script files.
        /// </value>
        public IEnumerable<ScriptMetaInfo> ScriptFiles { get; set; }

        /// <summary>
        /// Gets or sets the data templates.
        /// </summary>
        /// <value>
        /// The data templates.
        /// </value>
        public List<DataTemplate> Data_Templates { get; set; }
        /// <summary>
        /// Null when the script bytes were not loaded.
        /// </summary>
        public ScriptBlob ScriptFileBlob { get; set; }
        /// <summary>
        /// Gets or sets the supporting files.
        /// </summary>
        /// <value>
        /// The supporting files.
        /// </value>
        public IEnumerable<SupportingDocument> SupportingFiles { get; set; }

        /// <summary>
        /// Gets or sets the input files.
        /// </summary>
        /// <value>
        /// The input files.
        /// </value>
        public IEnumerable<InputFile> InputFiles { get; set; }
    }

    /// <summary>
    /// Same as ScriptProjection without Data_Templates, for callers that do not need templates.
    /// </summary>
    public class ScriptProjectionWithoutDataTemplate
    {
        /// <summary>
        /// Gets or sets the script information.
        /// </summary>
        /// <value>
        /// The script information.
        /// </value>
        public List<ScriptFileInfo> ScriptInfo { get; set; }

        /// <summary>
        /// Gets or sets the script files.
        /// </summary>
        /// <value>
        /// The script files.
        /// </value>
        public IEnumerable<ScriptMetaInfo> ScriptFiles { get; set; }

        /// <summary>
        /// Null when the script bytes were not loaded.
        /// </summary>
        public ScriptBlob ScriptFileBlob { get; set; }
        /// <summary>
        /// Gets or sets the supporting files.
        /// </summary>
        /// <value>
        /// The supporting files.
        /// </value>
        public IEnumerable<SupportingDocument> SupportingFiles { get; set; }

        /// <summary>
        /// Gets or sets the input files.
        /// </summary>
        /// <value>
        /// The input files.
        /// </value>
        public IEnumerable<InputFile> InputFiles { get; set; }
    }

    /// <summary>
    /// Adds SapConnectionName and ScriptType to the name-check row used for data files and
    /// templates.
    /// </summary>
    public class CheckScriptByName
    {
        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        public Guid FileId { get; set; }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public short Version { get; set; }
        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Guid? CreatedBy { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public byte? Status { get; set; }
        /// <summary>
        /// Gets or sets the name of the sap connection.
        /// </summary>
        /// <value>
        /// The name of the sap connection.
        /// </value>
        public string SapConnectionName { get; set; }
        /// <summary>
        /// Gets or sets the type of the script.
        /// </summary>
        /// <value>
        /// The type of the script.
        /// </value>
        public byte ScriptType { get; set; }
    }
}

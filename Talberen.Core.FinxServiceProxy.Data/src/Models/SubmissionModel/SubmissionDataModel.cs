/*
 * The body of a submission. It holds lists of script info, script files, data templates, data
 * files, supporting and input files, data dictionaries and file contents, plus one revise
 * template. Every member except FileContents is left out of the JSON when null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public class SubmissionDataModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ScriptFileMetaInfo> ScriptInfo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ScriptFiles> ScriptFiles { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<DataTemplate> Data_Templates { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<DataFile> DataFile { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<SupportingFiles> SupportingFiles { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<InputFiles> InputFiles { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ReviseDataTemplate ReviseDataTemplate { get; set; }

        /// <summary>
        /// FileContents has no Ignore setting, so unless the serializer settings drop nulls, a null
        /// list is written out as null.
        /// </summary>
        public List<FileContents> FileContents { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<DataDictionary> DataDictionary { get; set; }
    }
}

/*
 * Groups file category names as string constants in a struct, and GetDescriptions lists them by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public struct FileType
    {
        public const string Document = "Document";
        public const string ScriptFiles = "ScriptFiles";
        public const string Data_Template = "Data_Template";
        public const string SupportingFiles = "SupportingFiles";
        public const string MetaInfo = "MetaInfo";
        public const string ScriptFileBlob = "ScriptFileBlob";
        public const string DataFile = "DataFile";
        public const string InputFiles = "InputFiles";
        public const string InputFileDocLibName = "Input Files";

        /// <summary>
        /// Returns the names of the public static fields, which here are the nine constants, not
        /// their values. The names match the values except for InputFileDocLibName, whose value is
        /// "Input Files". Callers should not rely on the order that GetFields returns.
        /// </summary>
        public static IEnumerable<string> GetDescriptions()
        {
            Type enumType = typeof(FileType);
            var values = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
            return values.Select(x => x.Name).ToList<string>();
        }
    }
}

/*
 * Parses a JSON payload into dynamic Data and routes file content to a handler chosen by a
 * case-insensitive file type. Scripts, data templates and the data dictionary each get their own
 * handler, and every other type goes to the data file handler. GetObjects should run first,
 * because the scripts path reads Data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic; 
using System.Linq;

namespace Talberen.Studio.Central.FinxHelper.Services
{
    public partial class SetFileContent
    {
        private dynamic data;

        public dynamic Data { get => data; set => data = value; }
        public void GetObjects(string jsonObjects)
        {
            Data = JToken.Parse(jsonObjects); 
        }
        public const string SolutionName = "SolutionName";
        public const string LibraryName = "LibraryName";
        public void SetFileContents(Dictionary<string, object> fileContent, string filePath, string fileGuid, string filetype,
            string dataIemId, Dictionary<string, string> docLibraryKeys)
        {
            // This is a reverse lookup: with keys {"Lib1": "/a"} and filePath "/a" it yields
            // "Lib1", and with no match the key is null.
            string docLibraryKeyName = docLibraryKeys.Where(x => x.Value.Equals(filePath)).FirstOrDefault().Key;
            if (filetype.Equals("scripts", StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(fileGuid))
                {
                    try
                    {

                        // Takes the parent id from the first ScriptFiles entry and passes the raw
                        // filePath, not the library key name.
                        fileGuid = Data["ScriptFiles"][0]["ParentFileId"].ToString();
                        SetFileContents(fileContent, filePath, fileGuid, docLibraryKeys);
                    }
                    catch
                    {
                        // Any exception in the try block, such as a missing ScriptFiles entry,
                        // lands here.
                        SetSingleFileContents(fileContent, filePath, fileGuid);
                    }
                }
                else
                {
                    SetFileContents(fileContent, docLibraryKeyName, fileGuid, docLibraryKeys);
                }
            }
            else if (filetype.Equals("datatemplates", StringComparison.InvariantCultureIgnoreCase))
            {
                SettemplateFileContents(fileContent, docLibraryKeyName, fileGuid);
            }
            else if (filetype.Equals("DataDictionary", StringComparison.InvariantCultureIgnoreCase))
            {
                SetDDFileContent(fileContent);
            }
            else
            {
                SetDataFileContents(fileContent, docLibraryKeyName, fileGuid, dataIemId);
            }
        }
    }
}

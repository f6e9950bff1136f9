using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;


    namespace Talberen.Studio.Central.FinxHelper.Services
    {
        public partial class SetFileContent
        {
            // Method to set file content in the given dictionary    
            public void SettemplateFileContents(Dictionary<string, dynamic> fileContent, string libName, string fileGuid)
            {
                // Any failure, such as bad base64, a missing key or a duplicate key, is passed on,
                // and fileContent keeps whatever entries were already added.
                try
                {
                    // Decode the base64-encoded data into a byte array
                    byte[] file = Convert.FromBase64String(Data.DataTemplateFile["FileContent"].ToString());

                    // Read the file title
                    string fileName = Data.DataTemplateFile["Title"].ToString();

                    // Add library name, file name, and file content to the dictionary
                    fileContent.Add(LibraryName, libName);
                    // Only the last path segment is kept, so a title of "a/b.xlsx" gives "b.xlsx"
                    // here but "lib/a/b.xlsx" in FILENAME.
                    fileContent.Add(SolutionName, Path.GetFileName(fileName));
                    fileContent.Add("FILE", file);
                    fileContent.Add("FILENAME", $"{libName}/{fileName}"); // using the file title

                    // Check if Data is available
                   
                        if (Data != null)
                        {
                            // Deserialize and add DocumentProps data to nested dictionary                   
                            fileContent.Add("DocumentProps", JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(Data.DataTemplateFile.ToString()));
                            // The indexer overwrites any Status that came from the template.
                            fileContent["DocumentProps"]["Status"] = "Data Template";
                            // ScriptInfo must exist in DocumentProps, or the lookup throws; it is
                            // turned into a nested dictionary so it is stored as an object rather
                            // than as JSON text.
                            fileContent["DocumentProps"]["ScriptInfo"] = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(fileContent["DocumentProps"]["ScriptInfo"].ToString());
                               
                            // Add additional key/value pairs
                            fileContent["DocumentProps"].Add("CONTENTTYPE", "DataTemplateDoc");
                            fileContent["DocumentProps"].Add("FileType", "DataTemplateDoc");
                        }
                    
                   
                }
                catch (Exception ex)
                {
                    // Handle exception: read the error message
                    string errorMessage = ex.Message;
                    throw;
                }
            }
        }
    } 

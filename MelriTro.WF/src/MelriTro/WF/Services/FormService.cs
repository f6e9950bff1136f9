/*
 * Reads a form file through the injected file service and returns it either as UTF-8 text with its
 * version or as a deserialized form object. Both public methods pass the inner service's status
 * and errors straight through, and treat a null response as NOT_FOUND. The object path handles
 * only files of type "fz". It inflates the deflate data, then deserializes it with a
 * BinaryFormatter whose binder limits which types may be created. Results are cached by file name
 * in a table shared by every call on this service instance.
 */
using MelriTro.SharedInfra.IServices;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Threading.Tasks;
using System.IO.Compression;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using Unity;

namespace MelriTro.WF.Services
{
    public class FormService : IFormService
    {
        private readonly IFormFileService iFormFileService = null;
        /// <summary>
        /// Deserialized forms keyed by the file name passed in; entries are added but never removed
        /// here.
        /// </summary>
        private Hashtable nameToFormZombie = new Hashtable();
        private readonly ILogger<FormService> Logger;
        public FormService(IFormFileService formFileService, ILogger<FormService> Logger)
        {
            this.iFormFileService = formFileService;
            this.Logger = Logger;
        }

        /// <summary>
        /// A null response gives NOT_FOUND with a File_NOT_FOUND error entry.
        /// </summary>
        public async Task<ServiceResponse<FormFileStringData>> GetFormFilebyProcDefIDAsync(Guid procDefId, string type, string FileName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<FormFileStringData> lstGetFormResponse = new ServiceResponse<FormFileStringData>();
            var response = await iFormFileService.GetFormFilebyProcDefIDAsync(procDefId, type, FileName);
            if (response != null)
            {
                // Result is read only after the error list proves empty.
                if (response.Errors.Count > 0)
                {
                    lstGetFormResponse.ResponseStatus = response.ResponseStatus;
                    lstGetFormResponse.Errors = response.Errors;
                    return lstGetFormResponse;
                }

           
                FormFileStringData theResult = new FormFileStringData();
                // Encoding.UTF8.GetString keeps a leading byte order mark, so one in the file
                // stays in the returned string.
                theResult.FileContentInString = Encoding.UTF8.GetString(response.Result.FileContent);
                theResult.Version = response.Result.Version;

                lstGetFormResponse.ResponseStatus = ResponseStatus.SUCCESS;
                lstGetFormResponse.Result = theResult;
                Logger.LogDebug("Exiting");
                return lstGetFormResponse;
            }   

            Logger.LogError("File doesn't exist");
            lstGetFormResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
            lstGetFormResponse.AddError("File_NOT_FOUND", "File doesn't exist");

            Logger.LogDebug("Exiting");

            return lstGetFormResponse;

        }

        /// <summary>
        /// Any stored type other than "fz" still returns SUCCESS, with FormContentZombie left
        /// unset. Unlike the text method, the null-response case adds no error entry.
        /// </summary>
        public async Task<ServiceResponse<FormFileZombie>> GetFormZombiebyProcDefIDAsync(Guid procDefId, string type, string FileName)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<FormFileZombie> lstGetFormResponse = new ServiceResponse<FormFileZombie>();
            var response = await iFormFileService.GetFormFilebyProcDefIDAsync(procDefId, type, FileName);
            if (response != null)
            {
                FormFileZombie FormFileZombie = new FormFileZombie();
                if (response.Errors.Count > 0)
                {
                    lstGetFormResponse.ResponseStatus = response.ResponseStatus;
                    lstGetFormResponse.Errors = response.Errors;
                    return lstGetFormResponse;
                }

                var theFormZombie = response.Result;

                if(theFormZombie.Type == "fz")
                {
                    // The cache key is FileName alone, so different process definitions with the
                    // same file name get the object decoded first.
                    FormFileZombie.FormContentZombie = GetFormZombie(theFormZombie.FileContent, FileName);
                }
                lstGetFormResponse.ResponseStatus = ResponseStatus.SUCCESS;
                lstGetFormResponse.Result = FormFileZombie;
                Logger.LogDebug("GetLatestSolutionFileAsync Ended");

                return lstGetFormResponse;
            }

           
            Logger.LogError("File doesn't exist");
            lstGetFormResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
            Logger.LogDebug("Exiting");

            return lstGetFormResponse;
        }



        private FormZombie GetFormZombie(byte[] theFormZombieFileContent, string theViewName)
        {
            Logger.LogDebug("Entering");
            Logger.LogInformation("View Name: {0}", theViewName);

            // A cache hit skips decompression and deserialization entirely.
            FormZombie theResult = (FormZombie)nameToFormZombie[theViewName];
            if (theResult == null)
            {
                Stream formFileStream = null;
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream(theFormZombieFileContent))
                    {
                        // DeflateStream reads raw deflate data with no gzip or zlib header; the
                        // whole output is inflated into memory before deserializing.
                        using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
                        {
                            using (MemoryStream deCompressedData = new MemoryStream())
                            {
                                deflateStream.CopyTo(deCompressedData);
                                deflateStream.Close();
                                // CopyTo leaves the position at the end, and Deserialize reads
                                // from the current position, so the stream is rewound first.
                                deCompressedData.Seek(0, SeekOrigin.Begin);
                                BinaryFormatter theFormatter = new BinaryFormatter();
                                // Any type outside the binder's list throws
                                // SerializationException, which reaches the general catch and is
                                // rethrown.
                                theFormatter.Binder = new FormZombieBinder();
                                theResult = (FormZombie)theFormatter.Deserialize(deCompressedData);
                                // Only successful results are cached, so a file that fails is
                                // decoded again on the next call.
                                nameToFormZombie[theViewName] = theResult;
                            }
                        }
                    }
                }
                catch (FileNotFoundException fnfeEx)
                {
                    Logger.LogDebug(fnfeEx, "File Not Found Exception thrown at Get Form Zombie");

                }
                catch (Exception ex)
                {
                    Logger.LogDebug(ex, "Exception thrown in Get Form Zombie}");
                    throw;
                }
                finally
                {
                    if (formFileStream != null)
                        formFileStream.Close();
                }
            }

            Logger.LogDebug("Exiting");

            return theResult;
        }

        /// <summary>
        /// Binds only the types that FormPackageing writes a form zombie with: the zombie, its
        /// encrypted fields and the collections that hold its settings. Any other type throws.
        /// </summary>
        private sealed class FormZombieBinder : SerializationBinder
        {
            /// <summary>
            /// Dictionary serializes its comparer and stores its entries as KeyValuePair items, so
            /// those types are listed alongside each dictionary type.
            /// </summary>
            private static readonly Type[] KnownTypes =
            {
                typeof(FormZombie), typeof(EncryptedField), typeof(Hashtable), typeof(ArrayList),
                typeof(Dictionary<string, Dictionary<string, bool>>), typeof(KeyValuePair<string, Dictionary<string, bool>>),
                typeof(Dictionary<string, bool>), typeof(KeyValuePair<string, bool>),
                typeof(Dictionary<string, string>), typeof(KeyValuePair<string, string>),
                EqualityComparer<string>.Default.GetType()
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // An unresolvable name gives null, which is not in the list, so it also throws.
                Type theType = Type.GetType(typeName + ", " + assemblyName);
                if (Array.IndexOf(KnownTypes, theType) < 0)
                {
                    throw new SerializationException("Unexpected type in form file: " + typeName);
                }
                return theType;
            }
        }
    }
}

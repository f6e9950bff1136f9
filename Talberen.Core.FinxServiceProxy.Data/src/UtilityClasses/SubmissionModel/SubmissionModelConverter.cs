/*
 * Converts document descriptions into the entries of a submission model and gathers the raw bytes
 * of the files those entries name. Each Create helper copies fields from one source object into
 * one model entry, parsing the StoreRefId text into a Guid and, for versions, keeping only the
 * digits after a 'V'. FillFileContents then walks the lists held in dataModel and reads each
 * entry's FileName from disk, pairing the bytes with the entry's FileId. dataModel must therefore
 * be assigned and filled before FillFileContents runs. The public JSON method returns null in this
 * class; it and the Create helpers are virtual.
 */
using System;

using System.Collections.Generic;


using Talberen.Core.FinxServiceProxy.Data.Models;

using Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel;


using System.IO;

using Talberen.Core.FinxServiceProxy.Data.SapDownload;


using Talberen.Common.Logging;
using Microsoft.Extensions.Logging;



namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses.SubmissionModel

{
    public class SubmissionModelConverter

    {
        #region Properties



        /// <summary>

        /// Form01 documentinfo Data model

        /// </summary>

        public SubmissionDataModel dataModel

        {

            // State shared with FillFileContents, which reads every list in it; if this is still
            // null when that method runs, it throws a NullReferenceException.
            get;

            set;

        }



        #endregion



        #region public



        /// <summary>

        /// Converts the documents to Json string needed for finx api

        /// </summary>

        /// <param name="documents"></param>

        /// <returns></returns>

        public virtual string CreateJsonForSubmission(List<Document> documents)

        {

            return null;

        }



        #endregion



        #region protected



        /// <summary>

        ///Creates Supporting Files needed for finx files

        /// </summary>

        /// <param name="supporting"></param>

        /// <returns></returns>

        protected virtual SupportingFiles CreateSupportingFile(SupportingDocument supporting)

        {

            // StoreRefId must be Guid text: new Guid throws ArgumentNullException on null and
            // FormatException on other text. FileName is taken from LocalFileName, and
            // FillFileContents later opens that value as a path.
            return new SupportingFiles

            {

                Description = supporting.FileDescription,

                Title = supporting.Title,

                FileId = supporting.UniqueID,

                StoreRefId = new Guid(supporting.StoreRefId),

                ExistingFile = supporting.ExistingFile,

                FileName = supporting.LocalFileName

            };

        }





        /// <summary>

        ///Creates Input Files needed for finx files

        /// </summary>

        /// <param name="inputfile"></param>

        /// <returns></returns>

        protected virtual InputFiles CreateInputFile(InputFileDocument inputfile)

        {

            // The same Guid rule applies here. FillFileContents reads the bytes of every input
            // file, because input files have no ExistingFile flag to skip them.
            return new InputFiles

            {

                Description = inputfile.FileDescription,

                Title = inputfile.Title,

                FileId = inputfile.UniqueID,

                StoreRefId = new Guid(inputfile.StoreRefId),

                FileName = inputfile.FileName

            };

        }







        /// <summary>

        /// Creates Datafile needed for finx files

        /// </summary>

        /// <param name="txdatafile"></param>

        /// <returns></returns> 

        protected virtual DataTemplate CreateDataTemplate(dynamic txdatafile)

        {

            // txdatafile is dynamic, so each member access is bound at run time. A source object
            // without one of these members, such as Version, throws a RuntimeBinderException when
            // that line runs, not when the code compiles.
            TalberenLogger.Instance.LogDebug("Datatemplate object created");

            DataTemplate datatemplate = new DataTemplate();

            datatemplate.FileId = txdatafile.UniqueID;

            datatemplate.StoreRefId = new Guid(txdatafile.StoreRefId);

            datatemplate.Description = txdatafile.FileDescription;

            datatemplate.Title = txdatafile.Title;

            datatemplate.Version = txdatafile.Version;

            datatemplate.FileName = txdatafile.FileName;



            //Format version

            if (datatemplate.Version.IndexOf('V') > -1)

            {

                // The search for 'V' is case-sensitive, so "v1.0" is kept whole, and text with no
                // 'V' at all, such as "1.2", also stays unchanged. A null Version throws at the
                // IndexOf in the condition.
                int startPosition = datatemplate.Version.IndexOf('V');

                int endPosition = datatemplate.Version.IndexOf('.', startPosition);

                if (endPosition < 0) endPosition = datatemplate.Version.Length;

                // Keeps the text between the first 'V' and the first '.' after it, so "V12.3"
                // becomes "12". With no '.' after the 'V', the rest of the text is kept.
                datatemplate.Version = datatemplate.Version.Substring(startPosition + 1, endPosition - startPosition - 1);

            }



            TalberenLogger.Instance.LogDebug("datatemplate.FileId :::::::" + datatemplate.FileId);

            TalberenLogger.Instance.LogDebug("datatemplate.StoreRefId :::::::" + datatemplate.StoreRefId);

            TalberenLogger.Instance.LogDebug("datatemplate.Description :::::::" + datatemplate.Description);

            TalberenLogger.Instance.LogDebug("datatemplate.Title :::::::" + datatemplate.Title);

            TalberenLogger.Instance.LogDebug("datatemplate.Version :::::::" + datatemplate.Version);

            TalberenLogger.Instance.LogDebug("datatemplate.FileName :::::::" + datatemplate.FileName);




            // The FileName on this entry must be a readable path, because FillFileContents loads
            // it from either Data_Templates or DataFile.
            return datatemplate;

        }





        /// <summary>

        /// Creates Scrip file needed for finx files

        /// </summary>

        /// <param name="txScript"></param>

        /// <returns></returns>

        protected virtual ScriptFiles CreateScriptFiles(dynamic txScript)

        {

            TalberenLogger.Instance.LogDebug("CreateScriptFiles object created");

            ScriptFiles ScriptFilemodel = new ScriptFiles();

            ScriptFilemodel.SAPObject = txScript.SAPObject;

            // Title is only the last segment of FilePath: "C:\scripts\run.txt" gives "run.txt".
            // FileName is copied separately, and that is the path FillFileContents reads.
            ScriptFilemodel.Title = Path.GetFileName(txScript.FilePath);

            ScriptFilemodel.ClientData = txScript.ClientData;

            ScriptFilemodel.Description = txScript.FileDescription;

            ScriptFilemodel.FileId = txScript.UniqueID;

            ScriptFilemodel.FileName = txScript.FileName;

            // RecordingMode is always null on entries built by this method.
            ScriptFilemodel.RecordingMode = null;

            // The text name of the source is mapped to the enum here; see GetDataSourceType for
            // the fallback.
            ScriptFilemodel.DataSource = GetDataSourceType(txScript.DataSource);



            TalberenLogger.Instance.LogDebug("ScriptFilemodel.SAPObject :::::::" + ScriptFilemodel.SAPObject);

            TalberenLogger.Instance.LogDebug("ScriptFilemodel.Title :::::::" + ScriptFilemodel.Title);

            TalberenLogger.Instance.LogDebug("ScriptFilemodel.ClientData :::::::" + ScriptFilemodel.ClientData);

            TalberenLogger.Instance.LogDebug(" ScriptFilemodel.Description :::::::" + ScriptFilemodel.Description);

            TalberenLogger.Instance.LogDebug("ScriptFilemodel.FileName :::::::" + ScriptFilemodel.FileName);

            TalberenLogger.Instance.LogDebug("ScriptFilemodel.DataSource :::::::" + ScriptFilemodel.DataSource);


            return ScriptFilemodel;

        }





        /// <summary>

        /// Distinguish datasource type 

        /// </summary>

        /// <param name="dataSourceName"></param>

        /// <returns>DatasourceType</returns>

        protected virtual DatasourceType GetDataSourceType(string dataSourceName)

        {

            // Equals is called on the argument itself, so a null name throws a
            // NullReferenceException rather than falling through to the default.
            TalberenLogger.Instance.LogDebug("dataSourceName :::::::" + dataSourceName);



            // The comparisons ignore case: "msaccess" gives Access, and "XMLFORMS" gives WebForm.
            if (dataSourceName.Equals("MSExcel", StringComparison.InvariantCultureIgnoreCase))

            {

                return DatasourceType.Excel;

            }

            else if (dataSourceName.Equals("MSAccess", StringComparison.InvariantCultureIgnoreCase))

            {

                return DatasourceType.Access;

            }

            else if (dataSourceName.Equals("XMLForms", StringComparison.InvariantCultureIgnoreCase))

            {

                return DatasourceType.WebForm;

            }

            else

            {

                // Any other name, the empty string included, falls back to Excel, so an unknown
                // source never raises an error here.
                return DatasourceType.Excel;

            }

        }



        /// <summary>

        /// Creates Metainfo file needed for finx files

        /// </summary>

        /// <param name="txScript"></param>

        /// <returns></returns>

        protected virtual ScriptFileMetaInfo CreateMetaInfo(dynamic txScript)

        {

            TalberenLogger.Instance.LogDebug("CreateMetaInfo object created");

            ScriptFileMetaInfo metainfo = new ScriptFileMetaInfo();

            metainfo.Title = txScript.Title;

            metainfo.PublishAsWebService = txScript.PublishAsWebService;

            metainfo.StoreRefId = new Guid(txScript.StoreRefId);

            // The id comes from MetaInfoGuid, not UniqueID. A meta info entry and a script file
            // entry built from the same source object therefore carry different ids.
            metainfo.FileId = txScript.MetaInfoGuid;

            metainfo.Description = txScript.FileDescription;

            metainfo.Version = txScript.Version;



            //Format version

            if (metainfo.Version.IndexOf('V') > -1)

            {

                int startPosition = metainfo.Version.IndexOf('V');

                int endPosition = metainfo.Version.IndexOf('.', startPosition);

                if (endPosition < 0) endPosition = metainfo.Version.Length;

                // Same trim as for data templates: "V2.0" gives "2". If no '.' follows the 'V',
                // the rest of the text is kept.
                metainfo.Version = metainfo.Version.Substring(startPosition + 1, endPosition - startPosition - 1);

            }



            metainfo.ScriptType = txScript.ScriptType;

            // This method always leaves the three SAP connection fields null.
            metainfo.SAPClient = null;

            metainfo.SAPSystemId = null;

            metainfo.SAPConnectionName = null;



            TalberenLogger.Instance.LogDebug("metainfo.Title :::::::" + metainfo.Title);

            TalberenLogger.Instance.LogDebug("metainfo.ScriptType :::::::" + metainfo.ScriptType);

            TalberenLogger.Instance.LogDebug("metainfo.Version :::::::" + metainfo.Version);

            TalberenLogger.Instance.LogDebug("metainfo.StoreRefId :::::::" + metainfo.StoreRefId);

            TalberenLogger.Instance.LogDebug("metainfo.PublishAsWebService :::::::" + metainfo.PublishAsWebService);

            TalberenLogger.Instance.LogDebug("metainfo.SAPClient :::::::" + metainfo.SAPClient);


            return metainfo;

        }



        /// <summary>

        /// Fill file contents by Guid

        /// </summary>

        /// <returns>List of FileContents</returns>

        protected List<FileContents> FillFileContents()

        {

            TalberenLogger.Instance.LogDebug("FillFileContents object created");

            // Entries are added in a fixed order: data templates, script files, supporting files,
            // input files, data files, then data dictionary entries.
            List<FileContents> lstfilecontents = new List<FileContents>();



            #region Data Templates

            if (dataModel.Data_Templates != null)

            {

                foreach (DataTemplate temp in dataModel.Data_Templates)

                {

                    // ReadAllBytes loads the whole file into memory. A missing or unreadable file
                    // throws, and the whole list is lost. The FileId text is what ties these bytes
                    // to the matching metadata entry.
                    lstfilecontents.Add(new FileContents()

                    {

                        FileId = temp.FileId.ToString(),

                        FileBlob = File.ReadAllBytes(temp.FileName)

                    });

                }

            }

            #endregion



            #region Script File

            if (dataModel.ScriptFiles != null)

            {

                foreach (ScriptFiles script in dataModel.ScriptFiles)

                {

                    // Bytes are read from FileName, not from the FilePath that gave the script its
                    // Title.
                    lstfilecontents.Add(new FileContents()

                    {

                        FileId = script.FileId.ToString(),

                        FileBlob = File.ReadAllBytes(script.FileName)

                    });

                }

            }

            #endregion



            #region Supporting and Input file

            if (dataModel.SupportingFiles != null)

            {

                foreach (SupportingFiles support in dataModel.SupportingFiles)

                {

                    // A supporting file flagged ExistingFile contributes only its metadata here,
                    // with no bytes, while every other supporting file is read from its local
                    // path.
                    if (!support.ExistingFile)

                    {

                        lstfilecontents.Add(new FileContents()

                        {

                            FileId = support.FileId.ToString(),

                            FileBlob = File.ReadAllBytes(support.FileName)

                        });

                    }



                }

            }

            if (dataModel.InputFiles != null)

            {

                foreach (InputFiles input in dataModel.InputFiles)

                {

                    lstfilecontents.Add(new FileContents()

                    {

                        FileId = input.FileId.ToString(),

                        FileBlob = File.ReadAllBytes(input.FileName)

                    });

                }

            }

            #endregion



            #region Data File

            if (dataModel.DataFile != null)

            {

                // DataFile holds DataTemplate entries, like Data_Templates, and is read in the
                // same way; an id present in both lists produces two entries.
                foreach (DataTemplate data in dataModel.DataFile)

                {

                    lstfilecontents.Add(new FileContents()

                    {

                        FileId = data.FileId.ToString(),

                        FileBlob = File.ReadAllBytes(data.FileName)

                    });

                }

            }

            #endregion



            #region Data Dictionary

            if (dataModel.DataDictionary != null)

            {

                foreach (DataDictionary dataDictionay in dataModel.DataDictionary)

                {

                    // Dictionary entries are read from FileName in the same way as the entries
                    // above.
                    lstfilecontents.Add(new FileContents()

                    {

                        FileId = dataDictionay.FileId.ToString(),

                        FileBlob = File.ReadAllBytes(dataDictionay.FileName)

                    });

                }

            }

            #endregion




            TalberenLogger.Instance.LogDebug("FillFileContents object successful");

            // Ids are not de-duplicated, so the count equals the number of entries read across all
            // lists. Supporting files marked ExistingFile are not counted.
            return lstfilecontents;

        }



        #endregion

    }

}

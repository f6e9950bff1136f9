/*
 * Static helpers for the proxy's data layer: URL joining, content-type names for file types,
 * version incrementing, escaping of control characters, reading the cloud authentication type from
 * a local config file, and describing the current culture as XML. GetContentTypeForFileType feeds
 * IncludeInLibrary. GetDataFileCultureDetails produces the FileInfo XML that the data-file
 * converters put in each DataFile. ZipBase adds disk files to a zip archive. CombineUrl, CreateURL
 * and GetCloudAuthType catch exceptions and return an empty string or CloudAuthType.None instead,
 * and none of the helpers keeps state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Talberen.Common.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.FinxServiceProxy.Data.Interfaces;
using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public class UtilityFunctions
    {
        #region Global Methods For Library API Client

        /// <summary>
        /// This function accepts URL Paths and appends a '/' at the end and along with second path.
        /// </summary>
        /// <param name="path1">First path</param>
        /// <param name="path2">Second path</param>
        public static string CombineUrl(string path1, string path2)
        {
            TalberenLogger.Instance.LogDebug("Started");
            string tempUrl = string.Empty;
            try
            {
                // Trimming every trailing slash of path1 and leading slash of path2 leaves exactly
                // one "/" at the join, so "a//" and "//b" give "a/b". A null argument throws
                // inside the try, and an empty string is returned.
                tempUrl = path1.TrimEnd('/') + "/" + path2.TrimStart('/');
            }
            catch (Exception)
            {

            }
            TalberenLogger.Instance.LogDebug("Completed :: " + tempUrl);
            return tempUrl;
        }

        /// <summary>
        /// This function creates URL path by appending a '/' at the end.
        /// </summary>
        /// <param name="path1">Path</param>
        public static string CreateURL(string path1)
        {
            TalberenLogger.Instance.LogDebug("Started");
            string tempUrl = string.Empty;
            try
            {
                // Trailing slashes collapse to one, so "a//" gives "a/" and "a" gives "a/"; a null
                // path returns an empty string.
                tempUrl = path1.TrimEnd('/') + "/";
            }
            catch (Exception)
            {

            }
            TalberenLogger.Instance.LogDebug("Completed :: " + tempUrl);
            return tempUrl;
        }


        /// <summary>
        /// Check whether file is server link or not
        /// </summary>
        public static bool IsServerFile(string fileName)
        {
            return fileName.IsServerFile();
        }

        /// <summary>
        /// Get Content Type for respective file type
        /// </summary>      
        public static List<string> GetContentTypeForFileType(CentralFileType fileType)
        {
            List<string> contentType = new List<string>();
            foreach (CentralFileType item in Enum.GetValues(typeof(CentralFileType)))
            {
                // The switch depends only on fileType, so the first pass adds at most one name and
                // this check ends the loop on the next pass. A value with no case runs through
                // every enum value and returns an empty list.
                if (contentType.Any())
                {
                    break;
                }
                switch (fileType)
                {
                    case CentralFileType.ShuttleFile:
                        // Names are stored upper-cased so IncludeInLibrary can match them against
                        // upper-cased content type names.
                        contentType.Add("ShuttleFileDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.DataFile:
                        contentType.Add("DataFileDoc".ToUpperInvariant());                        
                        break;
                    case CentralFileType.Template:
                        contentType.Add("DataTemplateDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.QueryFile:
                        contentType.Add("QueryFileDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.QueryTemplate:
                        contentType.Add("QueryTemplateDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.SupportingFile:
                        contentType.Add("SupportingFileDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.WorkflowPackages:
                        contentType.Add("WorkflowFileDoc".ToUpperInvariant());
                        break;
                    case CentralFileType.ReferenceData:
                        contentType.Add("ReferenceFileDoc".ToUpperInvariant());
                        break;
                }
            }
            return contentType;
        }

        public static string IncrementVersion(string pstrVersion, bool integronlyversion = false)
        {
            TalberenLogger.Instance.LogDebug("Started");
            string version = string.Empty;
            // The leading "V" is dropped case-insensitively, and text that does not parse leaves
            // dblVersion at 0. For example "V3.0" becomes 4 and then "V4.0", "v2.5" becomes
            // "V3.5", and "abc" becomes "V1.0".
            if (pstrVersion.StartsWith("V", StringComparison.InvariantCultureIgnoreCase))
            {
                pstrVersion = pstrVersion.Substring(1);
            }
            double.TryParse(pstrVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out var dblVersion);
            dblVersion = dblVersion + 1;
            version = dblVersion.ToString(CultureInfo.InvariantCulture);
            // With integronlyversion set, the bare number is returned, so "V3.0" gives "4";
            // otherwise ".0" is added to whole numbers and the "V" prefix is put back.
            if (integronlyversion == false)
            {
                if (!version.Contains("."))
                {
                    version += ".0";
                }
                version = "V" + version;
            }
            TalberenLogger.Instance.LogDebug("Completed :: " + version);
            return version;
        }

        /// <summary>
        /// Removing escape sequence from source control
        /// </summary>
        /// <param name="pstrValue">Value</param>
        public static string RemoveEscapeSequence(string pstrValue)
        {
            // Each control character becomes a backslash followed by its letter, so a newline
            // turns into the two characters "\" and "n". The inserted characters are not control
            // characters, so later replacements never act on earlier output.
            pstrValue = pstrValue.Replace("\a", @"\a");
            pstrValue = pstrValue.Replace("\b", @"\b");
            pstrValue = pstrValue.Replace("\f", @"\f");
            pstrValue = pstrValue.Replace("\n", @"\n");
            pstrValue = pstrValue.Replace("\r", @"\r");
            pstrValue = pstrValue.Replace("\t", @"\t");
            pstrValue = pstrValue.Replace("\v", @"\v");
            return pstrValue;
        }

        /// <summary>
        /// To check given content types are part of library
        /// </summary>
        public static bool IncludeInLibrary(IList<ICentralContentType> contentTypes, CentralFileType fileTypeValue)
        {
            TalberenLogger.Instance.LogDebug("Started");
            bool isiDocContentType = false;            
            var fileType = GetContentTypeForFileType(fileTypeValue);
            // Matching is case-insensitive through upper-casing and stops at the first content
            // type whose name is in the list; an empty contentTypes list gives false.
            for (int i = 0; i < contentTypes.Count; i++)
            {              
                    if (fileType.Contains(contentTypes[i].Name.ToUpperInvariant()))
                    {
                        isiDocContentType = true;
                        break;
                    }                
            }

            TalberenLogger.Instance.LogDebug("Completed");

            return isiDocContentType;
        }
        #endregion

        /// <summary>
        /// This function will return cloud authtype saved in activation setting file.
        /// </summary>
        /// <returns>CloudAuthType</returns>
        public static CloudAuthType GetCloudAuthType()
        {
            TalberenLogger.Instance.LogDebug("Started");
            // The settings file is read from the roaming application data folder of the current
            // user.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeRen\Common\LicenseSettings.Config";
            try
            {
                XDocument xDoc = XDocument.Load(path);
                // An explicit CloudAuthType element wins; without it, a non-blank OnlineIdentity
                // element means OpenAuth. A missing file, bad XML or any other exception falls
                // through to None, and only that fall-through path reaches the "Completed" log.
                if (xDoc.Root.Element("ActivationSettings") != null)
                {
                    if (xDoc.Root.Element("ActivationSettings").Element("CloudAuthType") != null)
                    {
                        return xDoc.Root.Element("ActivationSettings").GetValueOfElement<CloudAuthType>("CloudAuthType");
                    }
                    else
                    {
                        if (xDoc.Root.Element("ActivationSettings").Element("OnlineIdentity") != null && !string.IsNullOrWhiteSpace(xDoc.Root.Element("ActivationSettings").GetValueOfElement<string>("OnlineIdentity")))
                        {
                            return CloudAuthType.OpenAuth;
                        }
                    }
                }
            }
            catch { }
            TalberenLogger.Instance.LogDebug("Completed");
            return CloudAuthType.None;
        }

        public static string GetDataFileCultureDetails(string fileName)
        {
            // Values are read from the current culture when the method runs, so a thread under
            // another culture produces different date patterns, decimal and group separators and
            // list separator for the same file name.
            XElement fileInfoElement = new XElement("DataFileInfo",
                new XElement("DataFileName", fileName),
                new XElement("DataFileCulture",
                    new XAttribute("Name", CultureInfo.CurrentCulture.Name),
                        new XElement("DateTimeFormat",
                            new XElement("ShortDatePattern", DateTimeFormatInfo.CurrentInfo.ShortDatePattern),
                            new XElement("LongDatePattern", DateTimeFormatInfo.CurrentInfo.LongDatePattern),
                            new XElement("ShortTimePattern", DateTimeFormatInfo.CurrentInfo.ShortTimePattern),
                            new XElement("LongTimePattern", DateTimeFormatInfo.CurrentInfo.LongTimePattern)
                        ),
                        new XElement("NumberFormat",
                            new XElement("NumberDecimalSeparator", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator),
                            new XElement("NumberGroupSeparator", NumberFormatInfo.CurrentInfo.NumberGroupSeparator)
                        ),
                        new XElement("TextInfo",
                            new XElement("ListSeparator", CultureInfo.CurrentCulture.TextInfo.ListSeparator)
                        )
                    )
                );

            // ToString returns the element as indented XML text, which the converters store in
            // DataFile.FileInfo.
            return fileInfoElement.ToString();
        }
    }
    public static class ZipBase
    {
        /// <summary>
        /// Zip a collection of disk files
        /// </summary>
        /// <param name="Files">Hashtable containing a collection
        /// of files to add key=internal name, value=diskfilename</param>
        public static void ZipDiskFile(System.Collections.Hashtable Files, string targetFileName)
        {
            TalberenLogger.Instance.LogDebug("Started");
            IDictionaryEnumerator e = Files.GetEnumerator();
            // Update mode opens an existing archive or creates a new one, so entries are added to
            // whatever the target already holds; the archive is written out when the using block
            // disposes it.
            using (var archive = ZipFile.Open(targetFileName, ZipArchiveMode.Update))
            {
                // Each key becomes the entry name and each value the source file path read from
                // disk. Hashtable enumeration order is not insertion order, so entries are added
                // in no guaranteed sequence.
                while (e.MoveNext())
                {
                    ZipFileExtensions.CreateEntryFromFile(archive, e.Value.ToString(), e.Key.ToString(), CompressionLevel.Optimal);
                }
            }
            TalberenLogger.Instance.LogDebug("Completed");
        }
    }
}

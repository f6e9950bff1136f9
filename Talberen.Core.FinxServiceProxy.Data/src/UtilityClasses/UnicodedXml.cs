/*
 * Loads an XML document into a new DataSet, either from a file path or from a caller's stream.
 * Both overloads set XmlResolver to null before reading, so external entities and DTD references
 * are not fetched. Both close the reader in a finally block, so it is released even when ReadXml
 * throws.
 */
using Microsoft.Extensions.Logging;
using System.Data;
using System.IO;
using System.Xml;
using Talberen.Common.Logging;

namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Class for handling unicoded xml
    /// </summary>
    public sealed class UnicodedXml
    {
        #region public Methods
        /// <summary>
        /// Method to read the unicoded xml
        /// </summary>
        /// <param name="pstrFilePath"></param>
        /// <returns></returns>
        public static DataSet ReadUnicodedXml(string pstrFilePath)
        {
            TalberenLogger.Instance.LogDebug("Started");

            DataSet ds = new DataSet();
            // The file is opened read-only. A missing file throws here, before the try, and the
            // exception propagates to the caller.
            FileStream fs = new FileStream(pstrFilePath, FileMode.Open, FileAccess.Read);
            XmlTextReader reader = new XmlTextReader(fs);
            reader.XmlResolver = null;
            try
            {
                ds.ReadXml(reader);
            }
            finally
            {
                reader.Close();
                fs.Dispose();
            }

            TalberenLogger.Instance.LogDebug("Completed");

            return ds;

        }

        /// <summary>
        /// Method to read unicoded xml from stream
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public static DataSet ReadUnicodedXml(Stream fileStream)
        {
            TalberenLogger.Instance.LogDebug("Started");

            DataSet ds = null;
            XmlTextReader reader = null;
            try
            {
                ds = new DataSet();
                reader = new XmlTextReader(fileStream);
                reader.XmlResolver = null;
                ds.ReadXml(reader);
            }
            finally
            {
                if (null != reader)
                {
                    // Closing an XmlTextReader built over a stream also closes that stream, so the
                    // caller's stream cannot be read again after this call.
                    reader.Close();
                    reader = null;
                }
            }

            TalberenLogger.Instance.LogDebug("Completed");

            return ds;

        }

        #endregion
    }
}

/*
 * Formats diagnostic data as XML: it wraps an exception's message and stack trace in an Exception
 * document, trims and enriches a log result, lifts the WFM trace text into a SapTrace element and
 * builds error-code keys. The methods are static and share no state, but FormatLogDetails edits
 * the XDocument it is given rather than a copy. The two enums beside them select how reference
 * data fields are read and in what form a built script is returned.
 */
using System;  
using System.Xml.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

namespace Talberen.Core.ServerInfrastructure.Helpers
{
    /// <summary>
    /// Class used for formatting the log and Exceptions.
    /// </summary>
    public static class FormatMessageHelper
    {
        /// <summary>
        /// Formats exception into xml.
        /// </summary>
        /// <param name="message">Exceptions message</param>
        /// <param name="stackTrace">Exceptions stackTrace</param>
        /// <returns></returns>
        public static XDocument FormatException(string message, string stackTrace)
        {
            TalberenLogger.Instance.LogDebug("Format Exception called.");

            XDocument returnXml = new XDocument(new XElement("Exception"));
            returnXml.Root.Add(new XElement("Message", message));
            returnXml.Root.Add(new XElement("StackTrace", stackTrace));

            TalberenLogger.Instance.LogDebug("Exception Tag: " + returnXml);

            return returnXml;
        }

        /// <summary>
        /// Formats log detila document
        /// </summary>
        /// <param name="logResult">XDocument logresult object</param>
        /// <param name="siteIdentifier">the CSP license id of the current user</param>
        /// <returns></returns>
        public static XElement FormatLogDetails(XDocument logResult, string siteIdentifier, string activelicense)
        {
            TalberenLogger.Instance.LogDebug("FormatLogDetails called.");

            // A null input yields an empty LogResult element, and a document without LogData is
            // returned as its own root, untouched.
            if (logResult == null)
            {
                return new XElement("LogResult");
            }
            else if (logResult.Root.Element("LogData") == null)
            {
                return logResult.Root;
            }

            #region Code to remove unwanted elements.
            if (logResult.Root.Element("LogData").Element("LogHeader") != null)
            {
                // Both header sections are removed from the caller's document, so it no longer
                // holds them after this call.
                logResult.Root.Element("LogData").Element("LogHeader").Remove();
            }

            if (logResult.Root.Element("LogData").Element("ExtendedLogHeader") != null)
            {
                logResult.Root.Element("LogData").Element("ExtendedLogHeader").Remove();
            }

            XElement commonElement = logResult.Root.Element("LogData").Element("Common");
            if (commonElement != null)
            {
                //code to replace timezone.
                string date = logResult.Root.Element("LogData").Element("Common").GetValueOfElement<string>("DateTimeofRun");
                // DateTime.Parse throws FormatException when the text is not a recognizable date,
                // which ends formatting before any element is added.
                DateTime dt = DateTime.Parse(date);
                // A time parsed without an offset is treated as server local time and shifted by
                // the local UTC offset.
                dt = dt.ToUniversalTime();//to UTC

                // The custom format writes seven fractional digits and a literal Z.
                logResult.Root.Element("LogData").Element("Common").Element("DateTimeofRun").Value = dt.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ");

                // These five elements are appended after Common's existing children on each call.
                logResult.Root.Element("LogData").Element("Common").Add(new XElement("SiteGUID", siteIdentifier)); //Customerconfiginfo.siteguid
                logResult.Root.Element("LogData").Element("Common").Add(new XElement("ProductVersion", Utility.GetAppVersionFromMSI()));
                logResult.Root.Element("LogData").Element("Common").Add(new XElement("ClientProduct", "Integration Server"));
                logResult.Root.Element("LogData").Element("Common").Add(new XElement("License", activelicense));
                logResult.Root.Element("LogData").Element("Common").Add(new XElement("Credentials", "Foundation"));

            }

            // This step runs whether or not a Common section was found.
            Utility.ModifyTransactionElements(logResult.Root.Element("LogData"));

            #endregion

            // The returned element is still attached to logResult's tree.
            return logResult.Root.Element("LogData");
        }

        /// <summary>
        /// Formats WFM document by adding a id element and returns the updated xml
        /// </summary>
        /// <param name="logData">XDocument logData</param>
        /// <returns></returns>
        public static XElement GetWFMTrace(XDocument logData)
        {
            TalberenLogger.Instance.LogDebug("GetWFMTrace called.");

            XElement wfm = new XElement("SapTrace");
            wfm.Value = logData.Root.GetValueOfElement<string>("WFMTrace");

            TalberenLogger.Instance.LogDebug("WFM trace XElement: " + wfm);

            return wfm;
        }

        /// <summary>
        /// Builds a key from the prefix s_, a product segment and the code. Code 42 with Query
        /// gives s_q_42, while null or any other product, matched case-sensitively, gives s_42.
        /// </summary>
        public static string ErrorCodeKey(int code, string product = null)
        {
            System.Text.StringBuilder strerr = new System.Text.StringBuilder("s_");

            switch (product)
            {
                case "Transaction":
                    strerr.Append("t_");
                    break;
                case "Query":
                    strerr.Append("q_");
                    break;
            }

            return strerr.Append(code.ToString()).ToString();
        }
    }

    public enum ReferenceDataCreationMode
    {
        Manual,
        Query
    }

    /// <summary>
    /// Selects what ReferenceDataScriptBuilder returns: the script info object, its XML as Unicode
    /// bytes, or the fields serialized to JSON.
    /// </summary>
    public enum ReferenceDataBuildMode
    {
        ScriptInfo,
        Blob,
        Fields
    }
}

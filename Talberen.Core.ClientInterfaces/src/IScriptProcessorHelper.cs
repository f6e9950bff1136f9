using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Transaction;

namespace Talberen.Core.ClientInterfaces
{
    /// <summary>
    /// Holds the connections and the source data document as state, so the members below can share
    /// them across calls instead of receiving them each time.
    /// </summary>
    public interface IScriptProcessorHelper
    {
        /// <summary>
        /// Typed as object, so any connection kind can be stored.
        /// </summary>
        object SourceConnection { get; set; }

        /// <summary>
        /// Typed as object like the source connection.
        /// </summary>
        object DestinationConnection { get; set; }

        /// <summary>
        /// Source data document used by later processing calls on the same instance.
        /// </summary>
        XDocument SourceDataDocument { get; set; }

        /// <summary>
        /// Open the file and convert the contents of the sql as XPathNavigator object
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <returns>XpathNavigator Object</returns>
        XPathNavigator Open(string fileName);

        /// <summary>
        /// Open the sql object an return the Xpathnavigator object
        /// </summary>
        /// <param name="fileContents">XpathNavigator object</param>
        /// <returns>XpathNavigator object</returns>
        XPathNavigator OpenContents(XPathNavigator fileContents);

        /// <summary>
        /// Save the object to the sentframe file format
        /// </summary>
        /// <param name="scriptDoc">Script Xmldoc</param>
        /// <param name="additionalInformation">Additional information</param>
        /// <param name="fileName">Script Fil name to be saved</param>
        /// <param name="fileVersion">File Version</param>
        /// <param name="isNewFile">IsNew File :is this part of create new script file</param>
        void Save(XDocument scriptDoc, Dictionary<string, XDocument> additionalInformation, string fileName, double fileVersion, bool isNewFile);

        /// <summary>
        /// Run the script file validations as a precheck to any action happens
        /// </summary>
        /// <param name="objScriptDoc">Script Xml Doc</param>
        /// <param name="error">Error list</param>
        /// <param name="runOptions">Run options for the file validations</param>
        /// <returns>XDocument object</returns>
        XDocument RunValidations(XDocument objScriptDoc, ref Collection<string> error, Dictionary<string, object> runOptions);

        /// <summary>
        /// Format the Error(Exception) string
        /// </summary>
        /// <param name="objScriptDoc">Script Xml Doc</param>
        /// <returns>XDocument object </returns>
        XDocument FormatException(XDocument objScriptDoc);

        /// <summary>
        /// Format the Success string
        /// </summary>
        /// <param name="objScriptDoc">Script Xml Doc</param>
        /// <returns>XDocument object </returns>
        XDocument FormatSuccessMessage(XDocument objScriptDoc);

        /// <summary>
        /// Process the If conditions in the script
        /// </summary>
        /// <param name="destinationDoc">Destination Xml Doc</param>
        /// <param name="sourceDataDoc">Source Data Xml Doc</param>
        /// <param name="firstRunValue">Flag indicating first run</param>
        /// <param name="currentFileName">Current filename</param>
        /// <param name="elsevalue">Else Value</param>
        XPathNavigator ProcessIfConditions(object destinationDoc, object sourceDataDoc, bool firstRunValue, string currentFileName, string elsevalue);

        /// <summary>
        /// Process the LOV(List of Values) conditions in the script
        /// </summary>
        /// <param name="destinationDoc">Destination Xml Doc</param>
        /// <param name="sourceDataDoc">Source Data Xml Doc</param>
        /// <param name="currentFileName">Current Filename</param>
        /// <param name="dataSourceType">Data Source Type</param>
        XPathNavigator ProcessLOVConditions(object destinationDoc, object sourceDataDoc, string currentFileName, string dataSourceType);

        /// <summary>
        /// Get the firstRun value
        /// </summary>
        /// <param name="firstRunValue">firstRun Value</param>
        /// <returns>bool true or false</returns>
        bool GetFirstRunValue(object firstRunValue);

        /// <summary>
        /// Generate the Adapter File Structure
        /// </summary>
        /// <param name="objScriptDoc">Script Xml Doc</param>
        /// <param name="runOptions">run options dictionary</param>
        XDocument GenerateAdapterStructure(XDocument objScriptDoc, Dictionary<string, object> runOptions);

        /// <summary>
        /// Loads the script from its byte stream and returns XDocument
        /// </summary>
        /// <param name="scriptByteStream">script content</param>
        /// <param name="fileName">file name to be used as adapter file name</param>
        /// <param name="isLinked">check if the tsf is linked or not</param>
        /// <returns>Script Xml Doc</returns>
        XDocument GetScriptDocument(byte[] scriptByteStream, string fileName, bool isLinked = false);

        /// <summary>
        /// Validates one field against the adapter configuration and reports the outcome as text.
        /// </summary>
        string ValidateData(RowSourceField fieldData, DataAdapterConfig config);

    }
}

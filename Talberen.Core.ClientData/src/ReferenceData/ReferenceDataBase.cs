namespace Talberen.Core.ClientData.ReferenceData
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Reference Data is used for RFQ SAP Integration by Talberen Interface
    /// </summary>
    public abstract class ReferenceDataBase : ReferenceDataNotificationHandler
    {
        /// <summary>
        /// Serializes Reference Data into an xml document
        /// </summary>
        /// <returns>Serialized Reference Data</returns>
        public abstract XDocument WriteXml();

        /// <summary>
        /// Deserializes Reference Data from XDocument to ReferenceData Structures
        /// </summary>
        /// <param name="xDoc">XML Document Object</param>
        public abstract void PopulateScriptInfoFromScriptDoc(XDocument xDoc);
    }
}

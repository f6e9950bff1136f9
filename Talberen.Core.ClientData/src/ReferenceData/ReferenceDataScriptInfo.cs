using Talberen.Core.ClientData.Enums;
using System;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel.Composition;


namespace Talberen.Core.ClientData.ReferenceData
{
    /// <summary>
    /// Scripet Info with all metadata for processing script from TM.
    /// </summary>
    [Serializable]
    [Export("ReferenceData", typeof(ReferenceDataBase))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReferenceDataScriptInfo : ReferenceDataBase
    {
        private ReferenceDataHeaderInfo header;
        private ReferenceDataRunOptions runOptions;
        private ReferenceDataLogInfo logDataField;
        private ReferenceDataDataSource dataSourceInfo;
        private ReferenceDataFieldList fieldList;
        private XDocument scriptDoc = null;
        private string type = string.Empty;
        /// <summary>
        /// Runs the parameterless constructor first, so every part exists before the document is
        /// read into it.
        /// </summary>
        public ReferenceDataScriptInfo(XDocument scriptDoc)
            : this()
        {
            PopulateScriptInfoFromScriptDoc(scriptDoc);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public ReferenceDataScriptInfo()
        {
            // Every part is created here, so CreateFromXml can call ReadXml on each of them
            // without null checks.
            this.Header = new ReferenceDataHeaderInfo();
            this.LogDataField = new ReferenceDataLogInfo();
            this.DataSourceInfo = new ReferenceDataDataSource();
            this.RunOptions = new ReferenceDataRunOptions();
            this.FieldList = new ReferenceDataFieldList();
        }

        /// <summary>
        /// Function to Populate script information from xml.
        /// </summary>
        /// <param name="scriptDoc">scriptDoc</param>
        public override void PopulateScriptInfoFromScriptDoc(XDocument scriptDoc)
        {
            // The source document is kept in ScriptDoc alongside the parsed values.
            ScriptDoc = scriptDoc;
            CreateFromXml(scriptDoc);
        }

        /// <summary>
        /// For Storing the script Xml.
        /// </summary>
        public XDocument ScriptDoc
        {
            get { return scriptDoc; }
            set { scriptDoc = value; }
        }

        /// <summary>
        /// Is new file boolean flag to check new script.
        /// </summary>
        public bool IsNewFile
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the Header information.
        /// </summary>
        public ReferenceDataHeaderInfo Header
        {
            get { return header; }
            set { header = value; }
        }

        /// <summary>
        /// Stores the run options used for processing script.
        /// </summary>
        public ReferenceDataRunOptions RunOptions
        {
            get { return runOptions; }
            set { runOptions = value; }
        }

        /// <summary>
        /// Stores the Log field data used for updating the log.
        /// </summary>
        public ReferenceDataLogInfo LogDataField
        {
            get { return logDataField; }
            set { logDataField = value; }
        }

        /// <summary>
        /// Datasource information.
        /// </summary>
        public ReferenceDataDataSource DataSourceInfo
        {
            get { return dataSourceInfo; }
            set { dataSourceInfo = value; }
        }

        /// <summary>
        /// Field List for Mapped fields.
        /// </summary>
        public ReferenceDataFieldList FieldList
        {
            get { return fieldList; }
            set { fieldList = value; }
        }
        /// <summary>
        /// Type of script
        /// </summary>
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">Reference data script info Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataScriptInfo info = obj as ReferenceDataScriptInfo;
            if (info == null)
            {
                return false;
            }
            // Type, IsNewFile and ScriptDoc do not take part in equality.
            var areEqual = (this.RunOptions.Equals(info.RunOptions) && this.DataSourceInfo.Equals(info.DataSourceInfo) && this.LogDataField.Equals(info.LogDataField)
                     && this.FieldList.Equals(info.FieldList) && this.header.Equals(info.header));
            return areEqual;
        }

        /// <summary>
        /// Reads the Scripet info from document.
        /// </summary>
        /// <param name="scriptDoc">scriptDoc</param>
        protected void CreateFromXml(XDocument scriptDoc)
        {
            // The read order does not matter, because each part reads its own child element of the
            // root. A missing header, log or run-options element makes that part's ReadXml throw,
            // while a missing field list gives an empty list.
            Type = scriptDoc.Root.GetValueOfAttribute<string>("Type");
            Header.ReadXml(scriptDoc.Root.Element("ReferenceDataHeader"));
            LogDataField.ReadXml(scriptDoc.Root.Element("ReferenceDataLogData"));
            DataSourceInfo.ReadXml(scriptDoc.Root.Element("ReferenceDataSourceInfo"));
            RunOptions.ReadXml(scriptDoc.Root.Element("ReferenceDataRunOptions"));
            FieldList.ReadXml(scriptDoc.Root.Element("ReferenceDataFieldList"));
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Writes the scriptinfo data to xml.
        /// </summary>
        /// <returns></returns>
        public override XDocument WriteXml()
        {
            XElement xmlHeader = this.Header.WriteXml();
            XElement xmlLogData = this.LogDataField.WriteXml();
            XElement xmlDataSourceInfo = this.DataSourceInfo.WriteXml();
            XElement xmlRunOptions = this.RunOptions.WriteXml();
            XElement xmlFieldList = this.FieldList.WriteXML();
            // The root is ScriptInfo, with the script type as an attribute. The child element
            // names must match the ones CreateFromXml looks up.
            XDocument xmlDoc = new XDocument(
                new XElement("ScriptInfo",
                    new XAttribute("Type", Type),
                    xmlHeader,
                    xmlLogData,
                    xmlDataSourceInfo,
                    xmlRunOptions,
                    xmlFieldList
                ));
            return xmlDoc;
        }
    }
}

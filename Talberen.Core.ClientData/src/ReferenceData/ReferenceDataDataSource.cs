/*
 * Holds one reference data source as four strings, each setter raising a change notification named
 * after its property. ReadXml and WriteXml map these to an element with Type as an attribute and
 * the rest as child elements, and Equals compares all four with a looser file name rule.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Talberen.Core.ClientData.ReferenceData
{
    public class ReferenceDataDataSource : ReferenceDataNotificationHandler
    {
        /// <summary>
        /// Backing fields start empty rather than null, so a new instance can be compared and
        /// written before any value is set.
        /// </summary>
        private string fileNameField = string.Empty;
        
        private string rowSourceField = string.Empty;
        
        private string sheetTypeField = string.Empty;
        
        private string typeField = string.Empty;
        
        public ReferenceDataDataSource()
        {
        }

        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                this.fileNameField = value;
                // The notification is raised on every set, even when the value is unchanged.
                this.RaisePropertyChanged("FileName");
            }
        }

        public string RowSource
        {
            get
            {
                return this.rowSourceField;
            }
            set
            {
                this.rowSourceField = value;
                this.RaisePropertyChanged("RowSource");
            }
        }

        public string SheetType
        {
            get
            {
                return this.sheetTypeField;
            }
            set
            {
                this.sheetTypeField = value;
                this.RaisePropertyChanged("SheetType");
            }
        }

        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Read From Xtl Doc
        /// </summary>
        /// <param name="xElement"></param>
        public void ReadXml(XElement xElement)
        {

            // Reads the same names WriteXml writes; the element's own name is not checked, so any
            // element with this layout is accepted.
            this.Type = xElement.GetValueOfAttribute<string>("Type");
            this.FileName = xElement.GetValueOfElement<string>("FileName");
            this.RowSource = xElement.GetValueOfElement<string>("RowSource");
            this.SheetType = xElement.GetValueOfElement<string>("SheetType");



        }

        public override bool Equals(object obj)
        {
            ReferenceDataDataSource rt = obj as ReferenceDataDataSource;
            if (rt == null)
            {
                return false;
            }

            // File names match when both are null or empty, when the argument's directory ends in
            // TEMP in any case, or when they are ordinally equal. Example: an argument file
            // C:\Work\Temp\a.xlsx gives directory C:\Work\Temp, upper-cased C:\WORK\TEMP, so it
            // matches whatever this instance's file is; only the argument's path is tested this
            // way.
            return (
                    rt.Type.Equals(this.Type) &&
                    (
                        (string.IsNullOrEmpty(rt.FileName) && string.IsNullOrEmpty(this.FileName)) ||
                        (!string.IsNullOrEmpty(rt.FileName) && (Path.GetDirectoryName(rt.FileName) ?? string.Empty).ToUpperInvariant().EndsWith("TEMP")) ||
                        string.Equals(rt.FileName, this.FileName)
                     ) &&
                    rt.RowSource.Equals(this.RowSource) &&
                    rt.SheetType.Equals(this.SheetType)
                    );
        }

        /// <summary>
        /// A constant hash keeps objects that Equals treats as equal on the same hash code,
        /// whatever the file name rule matched.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Write xtl Doc
        /// </summary>
        public XElement WriteXml()
        {
            // XAttribute rejects a null value, so Type must be non-null here; a null child value
            // just gives an empty element.
            XElement elmt = new XElement("ReferenceDataSourceInfo",
                new XAttribute("Type", this.Type),
                new XElement("FileName", this.FileName),
                new XElement("RowSource", this.RowSource),
                new XElement("SheetType", this.SheetType));
            return elmt;
        }
    }

}

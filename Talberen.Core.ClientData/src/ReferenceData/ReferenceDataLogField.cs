using System;
using System.Xml.Linq;
using Talberen.Core.ClientData.Enums;
using System.ComponentModel.Composition;

namespace Talberen.Core.ClientData.ReferenceData
{
    /// <summary>
    /// The log field to add the log messages.
    /// </summary>
    [Serializable]
    public class ReferenceDataLogField : ReferenceDataField
    {
        public ReferenceDataLogField()
        {
            // Both constructors mark the field as a log field, so FieldType is always LogField
            // unless it is set again later.
            this.FieldType = ReferenceDataFieldTypes.LogField;
        }

        public ReferenceDataLogField(ReferenceDataLogFields logFieldType)
        {
            this.FieldType = ReferenceDataFieldTypes.LogField;
            LogFieldType = logFieldType;
        }

        private ReferenceDataLogFields logFieldType;
        private bool appendTimeStamp;

        /// <summary>
        /// Type of the Log Field.(Run Log or Validate log)
        /// </summary>
        public ReferenceDataLogFields LogFieldType
        {
            get
            {
                return logFieldType;
            }

            set
            {
                logFieldType = value;
                this.RaisePropertyChanged("LogFieldType");
            }
        }

        /// <summary>
        /// Property to indicate if the file should append time stamp information.
        /// </summary>
        public bool AppendTimeStamp
        {
            get
            {
                return appendTimeStamp;
            }

            set
            {
                appendTimeStamp = value;
                this.RaisePropertyChanged("AppendTimeStamp");
            }
        }

        /// <summary>
        /// Read the log fields data from XML
        /// </summary>
        /// <param name="xElement">XML element for log fields</param>
        public void ReadXml(XElement xElement)
        {
            // Log fields are stored as attributes, not child elements. The MappedValue attribute
            // is read into MappedToColumn, and WriteXml writes it back the same way.
            // OutputFieldDetails must already exist, as ReferenceDataLogInfo's constructor
            // ensures.
            this.OutputFieldDetails.MappedToColumn = xElement.GetValueOfAttribute<string>("MappedValue");
            this.OutputFieldDetails.MappedColumnNumber = xElement.GetValueOfAttribute<int>("MappedNumber");
            this.Uid = xElement.GetValueOfAttribute<Guid>("Uid");
            // IsEnabled is set true only when the element exists. The element has already been
            // used by the reads above.
            if (xElement != null)
            {
                this.IsEnabled = true;
                this.AppendTimeStamp = xElement.GetValueOfAttribute<bool>("AppendTimeStamp");
            }
        }

        /// <summary>
        /// Writes the Log field data to XML
        /// </summary>
        /// <param name="logType">Log type - Run log or validate log</param>
        /// <returns>Logfield element in XML</returns>
        public XElement WriteXml(string logType)
        {
            XElement logElement = null;
            // The element name comes from the caller, either LogCol or ValidateLogCol, and all
            // values go in attributes.
            logElement = new XElement(logType,
                                    new XAttribute("MappedValue", OutputFieldDetails.MappedToColumn),
                                    new XAttribute("MappedNumber", OutputFieldDetails.MappedColumnNumber),
                                    new XAttribute("Uid", Uid),
                                    new XAttribute("AppendTimeStamp", this.AppendTimeStamp));

            return logElement;
        }

        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">Reference data Log field Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataLogField logField = obj as ReferenceDataLogField;
            // Only the Uid, column mapping, IsEnabled and AppendTimeStamp are compared. The base
            // field properties such as FieldName are not.
            if (logField != null)
                return ((logField.Uid.Equals(this.Uid)) && (logField.OutputFieldDetails.MappedToColumn.Equals(this.OutputFieldDetails.MappedToColumn)) &&
                        (logField.OutputFieldDetails.MappedColumnNumber.Equals(this.OutputFieldDetails.MappedColumnNumber)) && (logField.IsEnabled.Equals(this.IsEnabled))
                        && (logField.AppendTimeStamp.Equals(this.AppendTimeStamp)));
            else
                return false;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return 0;
        }
    }
}

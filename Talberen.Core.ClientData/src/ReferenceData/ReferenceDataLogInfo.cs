using Talberen.Core.ClientData.Enums;
using System;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel.Composition;

namespace Talberen.Core.ClientData.ReferenceData
{
    /// <summary>
    /// Log field info to hold run log and validate log fields
    /// </summary>
    public class ReferenceDataLogInfo : ReferenceDataNotificationHandler
    {
        /// <summary>
        /// Holds the run log and validate log column definitions of a script.
        /// </summary>
        private ReferenceDataLogField logColField;
        private ReferenceDataLogField validateLogColField;


        public ReferenceDataLogInfo()
        {
            // Each log column gets a fixed name, a fresh Uid and empty output details. ReadXml
            // then overwrites the Uid and the mapping from the script.
            this.LogCol = new ReferenceDataLogField(ReferenceDataLogFields.RunLog);
            this.LogCol.FieldName = "RUN LOG";
            this.LogCol.FieldDescription = "RUN LOG";
            this.LogCol.Uid = Guid.NewGuid();
            this.LogCol.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
            this.ValidateLogCol = new ReferenceDataLogField(ReferenceDataLogFields.ValidateLog);
            this.ValidateLogCol.FieldName = "VALIDATE LOG";
            this.ValidateLogCol.FieldDescription = "VALIDATE LOG";
            this.ValidateLogCol.Uid = Guid.NewGuid();
            this.ValidateLogCol.OutputFieldDetails = new ReferenceDataFieldOutputDetail();
        }

        /// <summary>
        /// Stores the Run Log data.
        /// </summary>
        public ReferenceDataLogField LogCol
        {
            get
            {
                return logColField;
            }
            set
            {
                logColField = value;
                this.RaisePropertyChanged("LogCol");
            }
        }

        /// <summary>
        /// Stores the validate log.
        /// </summary>
        public ReferenceDataLogField ValidateLogCol
        {
            get
            {
                return validateLogColField;
            }
            set
            {
                validateLogColField = value;
                this.RaisePropertyChanged("ValidateLogCol");
            }
        }

        /// <summary>
        /// Read the Log information from XML.
        /// </summary>
        /// <param name="xElement">Xml element</param>
        public void ReadXml(XElement xElement)
        {
            // A missing LogCol or ValidateLogCol child passes null to ReadXml, which throws before
            // its own null check is reached.
            LogCol.ReadXml(xElement.Element("LogCol"));
            ValidateLogCol.ReadXml(xElement.Element("ValidateLogCol"));
        }

        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">Reference data Log info Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataLogInfo logInfo = obj as ReferenceDataLogInfo;
            if (logInfo == null)
            {
                return false;
            }
            // A null column throws here.
            return (logInfo.LogCol.Equals(LogCol) && logInfo.ValidateLogCol.Equals(ValidateLogCol));
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Writes the log info data to XML.
        /// </summary>
        /// <returns></returns>
        public XElement WriteXml()
        {
            XElement xelementRunLogCol = null;
            // A null column produces no child element, because XElement skips null content.
            if (LogCol != null)
            {
                xelementRunLogCol = LogCol.WriteXml("LogCol");
            }
            XElement xelementValidateLogCol = null;
            if (ValidateLogCol != null)
            {
                xelementValidateLogCol = ValidateLogCol.WriteXml("ValidateLogCol");
            }
            XElement xelement = new XElement("ReferenceDataLogData",
                                    xelementRunLogCol,
                                    xelementValidateLogCol
                                    );
            return xelement;
        }
    }
}

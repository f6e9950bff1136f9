/*
 * Holds the descriptive header of a reference-data script (creator, creation time, reason, title
 * and description) and maps it to and from a ReferenceDataHeader element. The setters raise
 * PropertyChanged, but ReadXml assigns the backing fields directly, so loading from XML raises no
 * notifications.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel.Composition;


namespace Talberen.Core.ClientData.ReferenceData
{
    [Serializable]
    public class ReferenceDataHeaderInfo : ReferenceDataNotificationHandler
    {
        private string scriptCreator = string.Empty;
        /// <summary>
        /// Starts as the default DateTime until it is set or read. The string fields start empty
        /// rather than null.
        /// </summary>
        private DateTime dateTimeOfCreation;
        private string reasonToCreate = string.Empty;
        private string title = string.Empty;
        private string description = string.Empty;

        public string ScriptCreator
        {
            get
            {
                return scriptCreator;
            }

            set
            {
                scriptCreator = value;
                this.RaisePropertyChanged("ScriptCreator");
            }
        }

        public DateTime DateTimeOfCreation
        {
            get
            {
                return dateTimeOfCreation;
            }

            set
            {
                dateTimeOfCreation = value;
                this.RaisePropertyChanged("DateTimeOfCreation");
            }
        }
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
                this.RaisePropertyChanged("Description");
            }
        }
        public string ReasonToCreate
        {
            get
            {
                return reasonToCreate;
            }

            set
            {
                reasonToCreate = value;
                this.RaisePropertyChanged("ReasonToCreate");
            }
        }
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Reads the header information from XML.
        /// </summary>
        /// <param name="headerData">header data</param>
        public void ReadXml(XElement headerData)
        {
            // Assigning the fields instead of the properties means listeners are told of none of
            // these changes. Each value is found by the same child name that WriteXml uses.
            scriptCreator = headerData.GetValueOfElement<string>("ScriptCreator");
            dateTimeOfCreation = headerData.GetValueOfElement<DateTime>("DateTimeOfCreation");
            reasonToCreate = headerData.GetValueOfElement<string>("ReasonToCreate");
            title = headerData.GetValueOfElement<string>("Title");
            description = headerData.GetValueOfElement<string>("Description");
        }

        /// <summary>
        /// Write the header data from xml to file
        /// </summary>
        /// <returns>Xelement header data</returns>
        public XElement WriteXml()
        {
            // XElement converts the DateTime to round-trip text, keeping its Kind marker, and
            // writes the strings as element content. Child order here has no effect on ReadXml,
            // which looks up each value by name.
            XElement headerXml = new XElement("ReferenceDataHeader",
                new XElement("ScriptCreator", ScriptCreator),
                new XElement("DateTimeOfCreation", DateTimeOfCreation),
                new XElement("ReasonToCreate", ReasonToCreate),
                new XElement("Title", Title),
                new XElement("Description", Description));

            return headerXml;
        }
        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">Scripet Info Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataHeaderInfo header = obj as ReferenceDataHeaderInfo;
            // A null argument, or one of another type, is unequal. DateTimeOfCreation is compared
            // with DateTime.Equals, which looks only at ticks, so the same clock time with
            // different Kind values counts as equal.
            if (object.ReferenceEquals(header, null))
            {
                return false;
            }
            // The string properties use the static string.Equals, so null values compare without throwing.
            return (string.Equals(this.ScriptCreator, header.ScriptCreator) && this.DateTimeOfCreation.Equals(header.DateTimeOfCreation)
                && string.Equals(this.Description, header.Description) && string.Equals(this.ReasonToCreate, header.ReasonToCreate) && string.Equals(this.Title, header.Title));
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // A constant, so headers that Equals treats as equal always share a hash code.
            return 0;
        }
    }
}

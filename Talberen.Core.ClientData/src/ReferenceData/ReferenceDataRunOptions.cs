using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talberen.Core.ClientData;
using System.ComponentModel.Composition;

namespace Talberen.Core.ClientData.ReferenceData
{
    [Serializable]
    public class ReferenceDataRunOptions : ReferenceDataNotificationHandler
    {
        /// <summary>
        /// Holds the run's row range, a lock flag for each end of the range, and the reason for the
        /// run.
        /// </summary>
        private int startRowField;
        private bool startRowLockField = false;
        private int endRowField;
        private bool endRowLockField = false;
        private string runReasonField = string.Empty;

        /// <summary>
        /// Gets or sets the StartRow value.
        /// </summary>
        public int StartRow
        {
            get
            {
                return startRowField;
            }
            set
            {
                startRowField = value;
                this.RaisePropertyChanged("StartRow");
            }
        }

        /// <summary>
        /// Gets or sets the StartRowLock value.
        /// </summary>
        public bool StartRowLock
        {
            get
            {
                return startRowLockField;
            }
            set
            {
                startRowLockField = value;
                this.RaisePropertyChanged("StartRowLock");
            }
        }

        /// <summary>
        /// Gets or sets the EndRow value.
        /// </summary>
        public int EndRow
        {
            get
            {
                return endRowField;
            }
            set
            {
                endRowField = value;
                this.RaisePropertyChanged("EndRow");
            }
        }

        /// <summary>
        /// Gets or sets the EndRowLock value.
        /// </summary>
        public bool EndRowLock
        {
            get
            {
                return endRowLockField;
            }
            set
            {
                endRowLockField = value;
                this.RaisePropertyChanged("EndRowLock");
            }
        }

        /// <summary>
        /// Gets or sets the RunReason value.
        /// </summary>
        public string RunReason
        {
            get
            {
                return runReasonField;
            }
            set
            {
                runReasonField = value;
                this.RaisePropertyChanged("RunReason");
            }
        }

        /// <summary>
        /// Read the run options from XML.
        /// </summary>
        /// <param name="xElement">Xml element</param>
        public void ReadXml(XElement xElement)
        {
            // A missing StartRow or EndRow element leaves the matching lock flag unchanged.
            StartRow = xElement.GetValueOfElement<int>("StartRow");
            if (xElement.Element("StartRow") != null)
            {
                // The lock flag is stored as a Locked attribute on the row element itself,
                // matching WriteXml.
                StartRowLock = xElement.Element("StartRow").GetValueOfAttribute<bool>("Locked");
            }
            EndRow = xElement.GetValueOfElement<int>("EndRow");
            if (xElement.Element("EndRow") != null)
            {
                EndRowLock = xElement.Element("EndRow").GetValueOfAttribute<bool>("Locked");
            }
            RunReason = xElement.GetValueOfElement<string>("RunReason");
        }

        /// <summary>
        /// Write the run options to xml
        /// </summary>
        /// <returns>RunOptions xml element</returns>
        public XElement WriteXml()
        {
            XElement xelement = new XElement("ReferenceDataRunOptions",
                new XElement("RunReason", RunReason),
                new XElement("StartRow", StartRow, new XAttribute("Locked", StartRowLock)),
                new XElement("EndRow", EndRow, new XAttribute("Locked", EndRowLock))
                );
            return xelement;
        }

        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">Reference data run options Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataRunOptions runOptions = obj as ReferenceDataRunOptions;
            // A null argument, or an argument of another type, is not equal.
            if (runOptions == null)
            {
                return false;
            }
            return (runOptions.StartRow.Equals(this.StartRow) && runOptions.StartRowLock.Equals(this.StartRowLock) && runOptions.EndRow.Equals(this.EndRow) && runOptions.EndRowLock.Equals(this.EndRowLock) && string.Equals(runOptions.RunReason, this.RunReason));

        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return 0;
        }
    }
}

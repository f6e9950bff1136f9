/*
 * Models one mapped column of a reference-data script and moves it to and from XML. A
 * ReferenceDataField holds flag values and an optional ReferenceDataFieldOutputDetail, and that
 * detail being present marks the field as an output column. In the XML this is an Output flag,
 * which ReadXml tests before it reads the nested ReferenceDataOutput element.
 * ReferenceDataFieldList reads every ReferenceDataFieldDetail child into a new list and writes the
 * fields back in list order. All three types compare by their persisted values and return a
 * constant hash code, and the property setters call RaisePropertyChanged with the property's name.
 */
using Talberen.Core.ClientData.Enums;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Talberen.Core.ClientData;
using System.Runtime.CompilerServices;

namespace Talberen.Core.ClientData.ReferenceData
{
    /// <summary>
    /// A field for mapping any field from the source file (Excel, CSV and etc..)
    /// and for mapping the output (When writing to new file)
    /// </summary>
    [Serializable]
    public class ReferenceDataField : ReferenceDataFieldBase
    {
        /// <summary>
        /// Backing fields for the flag properties. Each starts false, so a field built in code is
        /// unselected, disabled, hidden, not calculated and writable until it is set or read from
        /// XML.
        /// </summary>
        private bool isSelected = false;
        private bool isEnabled = false;
        private bool isVisible = false;
        private bool isCalculatedColumn = false;
        private bool isReadOnly = false;

        /// <summary>
        /// Null means the field is not an output column. WriteXML then writes Output as false and
        /// leaves out ReferenceDataOutput.
        /// </summary>
        private ReferenceDataFieldOutputDetail outputFieldDetails;
        /// <summary>
        /// Property indicating if the field is visible or not
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            // Like every setter in this file, this raises the change notification on each
            // assignment, even when the new value equals the old one.
            set { isVisible = value; this.RaisePropertyChanged("IsVisible"); }
        }

        /// <summary>
        /// Property to indicate if the field calculated column
        /// </summary>
        public bool CalculatedColumn
        {
            get { return isCalculatedColumn; }
            set { isCalculatedColumn = value; this.RaisePropertyChanged("CalculatedColumn"); }
        }

        /// <summary>
        /// Property to set the field readonly or writable
        /// </summary>
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; this.RaisePropertyChanged("IsReadOnly"); }
        }

        /// <summary>
        /// Indicates whether the field is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; this.RaisePropertyChanged("IsSelected"); }
        }


        /// <summary>
        /// Sets the Value for the fields.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Holds the ouput fields details.
        /// </summary>
        public ReferenceDataFieldOutputDetail OutputFieldDetails
        {
            get
            {
                return outputFieldDetails;
            }
            set
            {
                outputFieldDetails = value;
                this.RaisePropertyChanged("OutputFieldDetails");
            }
        }

        /// <summary>
        /// Indicates whether the field is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; this.RaisePropertyChanged("IsEnabled"); }
        }

        /// <summary>
        /// Returns a constant so that any two instances Equals treats as equal share a hash code,
        /// which puts every instance in the same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">ReferenceDataField Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            // Compares every value that WriteXML persists, including the output detail, but not
            // Value. FieldName, FieldDescription, FieldDataType and FieldFormula are compared
            // through their own instance Equals, so this instance needs them non-null.
            ReferenceDataField referenceDataField = obj as ReferenceDataField;
            if (referenceDataField != null)
                return ((this.FieldName.Equals(referenceDataField.FieldName)) && (this.FieldDescription.Equals(referenceDataField.FieldDescription)) &&
                    (this.FieldLength.Equals(referenceDataField.FieldLength)) && (this.FieldType.Equals(referenceDataField.FieldType)) &&
                    (this.FieldDataType.Equals(referenceDataField.FieldDataType)) && (this.FieldFormula.Equals(referenceDataField.FieldFormula)) &&
                    this.IsEnabled.Equals(referenceDataField.IsEnabled) && this.IsSelected.Equals(referenceDataField.IsSelected) &&
                    this.CalculatedColumn.Equals(referenceDataField.CalculatedColumn) && this.IsReadOnly.Equals(referenceDataField.IsReadOnly) &&
                    this.IsVisible.Equals(referenceDataField.IsVisible) && AreOutputDetailsEqual(this.OutputFieldDetails, referenceDataField.OutputFieldDetails));
            else
                return false;
        }

        /// <summary>
        /// Two missing details are equal and one missing detail is unequal. Two present details
        /// defer to ReferenceDataFieldOutputDetail.Equals.
        /// </summary>
        private bool AreOutputDetailsEqual(ReferenceDataFieldOutputDetail outputFieldDetail1, ReferenceDataFieldOutputDetail outputFieldDetail2)
        {
            if (outputFieldDetail1 == null && outputFieldDetail2 == null)
            {
                return true;
            }
            else if (outputFieldDetail1 != null && outputFieldDetail2 != null)
            {
                return outputFieldDetail1.Equals(outputFieldDetail2);
            }
            else
                return false;
        }
        /// <summary>
        /// Read Input data fields from XML
        /// </summary>
        /// <param name="fieldDetailElement">fieldDetailElement</param>
        public void ReadXml(XElement fieldDetailElement)
        {
            // Each value is looked up by child element name, so element order does not matter.
            // WriteXML puts FieldFormula after IsSelected, while this reads it earlier.
            FieldName = fieldDetailElement.GetValueOfElement<string>("FieldName");
            FieldDescription = fieldDetailElement.GetValueOfElement<string>("FieldDescription");
            FieldLength = fieldDetailElement.GetValueOfElement<int>("FieldLength");
            FieldType = fieldDetailElement.GetValueOfElement<ReferenceDataFieldTypes>("FieldType");
            FieldDataType = fieldDetailElement.GetValueOfElement<string>("FieldDataType");
            FieldFormula = fieldDetailElement.GetValueOfElement<string>("FieldFormula");
            IsEnabled = fieldDetailElement.GetValueOfElement<bool>("IsEnabled");
            IsSelected = fieldDetailElement.GetValueOfElement<bool>("IsSelected");
            CalculatedColumn = fieldDetailElement.GetValueOfElement<bool>("CalculatedColumn");
            IsVisible = fieldDetailElement.GetValueOfElement<bool>("IsVisible");
            IsReadOnly = fieldDetailElement.GetValueOfElement<bool>("IsReadOnly");
            // The Output flag, not the presence of ReferenceDataOutput, decides whether output
            // details are read. When the flag is false, OutputFieldDetails keeps whatever it held
            // before and is not set to null, so reading into a reused field keeps an earlier
            // detail.
            if (fieldDetailElement.GetValueOfElement<bool>("Output"))
            {
                // A new detail replaces any existing one before its six values are read. The
                // nested element is looked up again for each value.
                OutputFieldDetails = new ReferenceDataFieldOutputDetail();
                OutputFieldDetails.MappedToColumn = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<string>("MappedToColumn");
                OutputFieldDetails.MappedValue = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<string>("MappedValue");
                OutputFieldDetails.IsSortField = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<bool>("IsSortField");
                // The sort type is stored under the element name FieldSortType, the same name
                // WriteXML uses.
                OutputFieldDetails.SortType = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<ReferenceDataSortTypes>("FieldSortType");
                OutputFieldDetails.MappedColumnNumber = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<int>("MappedColumnNumber");
                OutputFieldDetails.IsRequired = fieldDetailElement.Element("ReferenceDataOutput").GetValueOfElement<bool>("IsRequired");
            }
        }

        /// <summary>
        /// Write the Column mapping data to Xml
        /// </summary>
        /// <returns>Xelement</returns>
        public XElement WriteXML()
        {
            // Output is written first, as true or false depending on whether OutputFieldDetails is
            // set. This is the flag ReadXml tests, and XElement writes bool values as lowercase
            // true and false.
            XElement xFieldDetail = new XElement("ReferenceDataFieldDetail");
            bool isOutput = OutputFieldDetails != null;
            if (isOutput)
            {
                xFieldDetail.Add(new XElement("Output", true));
            }
            else
            {
                xFieldDetail.Add(new XElement("Output", false));
            }

            xFieldDetail.Add(new XElement("FieldName", FieldName));
            xFieldDetail.Add(new XElement("FieldDescription", FieldDescription));
            xFieldDetail.Add(new XElement("FieldLength", FieldLength));
            xFieldDetail.Add(new XElement("FieldType", FieldType));
            xFieldDetail.Add(new XElement("FieldDataType", FieldDataType));
            xFieldDetail.Add(new XElement("IsEnabled", IsEnabled));
            xFieldDetail.Add(new XElement("IsSelected", IsSelected));
            xFieldDetail.Add(new XElement("FieldFormula", FieldFormula));
            xFieldDetail.Add(new XElement("CalculatedColumn", CalculatedColumn));
            xFieldDetail.Add(new XElement("IsVisible", IsVisible));
            xFieldDetail.Add(new XElement("IsReadOnly", IsReadOnly));
            // The nested output element is added last and only for output fields, which mirrors
            // the branch in ReadXml.
            if (isOutput)
            {
                XElement referenceDataOutput = new XElement("ReferenceDataOutput");
                referenceDataOutput.Add(new XElement("MappedToColumn", OutputFieldDetails.MappedToColumn));
                referenceDataOutput.Add(new XElement("MappedColumnNumber", OutputFieldDetails.MappedColumnNumber));
                referenceDataOutput.Add(new XElement("MappedValue", OutputFieldDetails.MappedValue));
                referenceDataOutput.Add(new XElement("IsSortField", OutputFieldDetails.IsSortField));
                referenceDataOutput.Add(new XElement("FieldSortType", OutputFieldDetails.SortType));
                referenceDataOutput.Add(new XElement("IsRequired", OutputFieldDetails.IsRequired));
                xFieldDetail.Add(referenceDataOutput);
            }
            return xFieldDetail;
        }

        public override ReferenceDataField Clone()
        {
            // MemberwiseClone makes a shallow copy. The flag values are copied, but the clone and
            // the original share the same OutputFieldDetails instance, so a change made to that
            // detail through one is seen through the other.
            return (ReferenceDataField)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Describes the output field details of each field
    /// </summary>
    [Serializable]
    public class ReferenceDataFieldOutputDetail : ReferenceDataNotificationHandler
    {
        #region Construtors
        /// <summary>
        /// Sets the same defaults as the field initializers: column number 0, empty strings, no
        /// sort, and neither a sort field nor required.
        /// </summary>
        public ReferenceDataFieldOutputDetail()
        {
            this.mappedColumnNumber = 0;
            this.mappedToColumn = string.Empty;
            this.mappedValue = string.Empty;
            this.sortType = ReferenceDataSortTypes.None;
            this.isSortField = false;
            this.isRequired = false;
        }

        #endregion


        private int mappedColumnNumber;
        private string mappedToColumn = string.Empty;
        private string mappedValue = string.Empty;
        private ReferenceDataSortTypes sortType;
        private bool isSortField;
        private bool isRequired;

        public ReferenceDataSortTypes SortType
        {
            get { return sortType; }
            set { sortType = value; this.RaisePropertyChanged("SortType"); }
        }

        public bool IsSortField
        {
            get { return isSortField; }
            set { isSortField = value; this.RaisePropertyChanged("IsSortField"); }
        }

        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; this.RaisePropertyChanged("IsRequired"); }
        }

        public string MappedToColumn
        {
            get { return mappedToColumn; }
            set
            {
                mappedToColumn = value;
                this.RaisePropertyChanged("MappedToColumn");
            }
        }

        public string MappedValue
        {
            get { return mappedValue; }
            set
            {
                mappedValue = value;
                this.RaisePropertyChanged("MappedValue");
            }
        }

        public int MappedColumnNumber
        {
            get { return mappedColumnNumber; }
            set
            {
                mappedColumnNumber = value;
                this.RaisePropertyChanged("MappedColumnNumber");
            }
        }
        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">ReferenceDataField Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataFieldOutputDetail referenceDataFieldOutputDetail = obj as ReferenceDataFieldOutputDetail;
            if (referenceDataFieldOutputDetail != null)
            {
                // MappedToColumn is compared null-safely through AreStringsEqual, but MappedValue
                // uses its instance Equals, so this instance needs a non-null MappedValue. For
                // example, two details that differ only in MappedColumnNumber, 2 against 3, are
                // unequal.
                return (AreStringsEqual(this.MappedToColumn, referenceDataFieldOutputDetail.MappedToColumn) && (this.mappedColumnNumber.Equals(referenceDataFieldOutputDetail.MappedColumnNumber)) &&
                        this.MappedValue.Equals(referenceDataFieldOutputDetail.MappedValue) && this.IsSortField.Equals(referenceDataFieldOutputDetail.IsSortField)
                        && this.SortType.Equals(referenceDataFieldOutputDetail.SortType) && this.IsRequired.Equals(referenceDataFieldOutputDetail.IsRequired));
            }

            else
                return false;
        }

        /// <summary>
        /// Two nulls are equal and a null against a non-null is unequal. Two non-null strings are
        /// compared ordinally through string.Equals.
        /// </summary>
        private bool AreStringsEqual(string string1, string string2)
        {
            if (string1 == null && string2 == null)
            {
                return true;
            }
            else if (string1 != null && string2 != null)
            {
                return string1.Equals(string2);
            }
            else
                return false;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // A constant hash, consistent with Equals for the same reason as in
            // ReferenceDataField.
            return 0;
        }

        public override string ToString()
        {
            // Defers to object.ToString, which returns the type's full name, because the base
            // class does not override it.
            return base.ToString();
        }
    }

    /// <summary>
    /// List of ReferenceDataFields
    /// </summary>
    [Serializable]
    public class ReferenceDataFieldList
    {
        #region Construtors
        public ReferenceDataFieldList()
        {
            // Starts with an empty list, so WriteXML on a new instance produces an empty
            // ReferenceDataFieldList element.
            this.items = new List<ReferenceDataField>();
        }
        #endregion

        private List<ReferenceDataField> items;

        public List<ReferenceDataField> Items
        {
            get { return items; }
            // The setter accepts any list, including null, and raises no notification. WriteXML
            // and Equals expect a list they can iterate.
            set { items = value; }
        }
        /// <summary>
        /// Read the fields to Xml
        /// </summary>
        /// <param name="fieldList">fieldList</param>
        public void ReadXml(XElement fieldList)
        {
            // Replaces the list object rather than filling the existing one, so a caller still
            // holding the old Items list keeps the old fields.
            this.items = this.ReadAllFields(fieldList);
        }

        /// <summary>
        /// Writes the fields to Xml.
        /// </summary>
        /// <returns>Xelement</returns>
        public XElement WriteXML(bool isRunTime = false)
        {
            // The null content adds nothing, so the element stays empty when there are no items.
            XElement xFieldList = new XElement("ReferenceDataFieldList", null);

            // Fields are written in list order, which is the order ReadAllFields reads them back
            // in.
            foreach (ReferenceDataField item in this.Items)
            {
                xFieldList.Add(item.WriteXML());
            }

            return xFieldList;
        }
        /// <summary>
        /// Overriding the Equal method to check the objects
        /// </summary>
        /// <param name="obj">ReferenceDataFieldList Object</param>
        /// <returns>returns if both objects are equal</returns>
        public override bool Equals(object obj)
        {
            ReferenceDataFieldList fieldList = obj as ReferenceDataFieldList;
            // The comparison is positional, so the same fields in a different order are unequal.
            // The cast gives null for any other type, which is reported as unequal.
            if (fieldList == null)
                return false;
            return AreListOfFieldDetailsEqual(this.Items, fieldList.Items);
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return 0;
        }

        private List<ReferenceDataField> ReadAllFields(XElement xefieldList)
        {
            List<ReferenceDataField> fieldList = new List<ReferenceDataField>();
            // A missing list element yields an empty list, not null. Only direct children named
            // ReferenceDataFieldDetail are read, each into a new field.
            if (xefieldList != null)
            {
                foreach (XElement fieldDetailElement in xefieldList.Elements("ReferenceDataFieldDetail"))
                {
                    ReferenceDataField referenceDataField = new ReferenceDataField();
                    // On a fresh field, OutputFieldDetails stays null unless the element's Output
                    // flag is true.
                    referenceDataField.ReadXml(fieldDetailElement);
                    fieldList.Add(referenceDataField);
                }
            }
            return fieldList;
        }

        /// <summary>
        /// Two null lists are equal and a single null list is unequal. Otherwise the counts must
        /// match and items are compared index by index, stopping at the first mismatch. For
        /// example, [A, B] against [A, C] matches at index 0 and returns false at index 1.
        /// </summary>
        private bool AreListOfFieldDetailsEqual(List<ReferenceDataField> actualList, List<ReferenceDataField> originalList)
        {
            if (actualList == null && originalList == null)
            {
                return true;
            }
            else if (actualList != null && originalList == null)
            {
                return false;
            }
            else if (actualList == null && originalList != null)
            {
                return false;
            }
            else
            {
                if (actualList.Count == originalList.Count)
                {
                    for (int iCount = 0; iCount < actualList.Count; iCount++)
                    {
                        // Uses ReferenceDataField.Equals, so an item's Value plays no part in list
                        // equality.
                        if (!actualList[iCount].Equals(originalList[iCount]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else return false;
            }
        }
    }
}

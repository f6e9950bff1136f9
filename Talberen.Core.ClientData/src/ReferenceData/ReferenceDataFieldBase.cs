namespace Talberen.Core.ClientData.ReferenceData
{
    using System;
    using Talberen.Core.ClientData.Enums;

    #region Reference Data Field Definition (Base Class)

    /// <summary>
    /// Reference Data Field is used for RFQ SAP Integration by Talberen Interface
    /// </summary>
    [Serializable]
    public abstract class ReferenceDataFieldBase : ReferenceDataNotificationHandler
    {
        /// <summary>
        /// Starts as Guid.Empty, so a field that was never assigned an id reports the empty Guid,
        /// not null.
        /// </summary>
        private Guid uid = Guid.Empty;

        private string name = string.Empty;

        private string description = string.Empty;

        /// <summary>
        /// Starts at 0 rather than null, so a new field reports a length of zero until something
        /// sets it or clears it to null.
        /// </summary>
        private int? fieldLength = 0;

        private string fieldDataType = string.Empty;

        private string fieldFormula = string.Empty;

        private ReferenceDataFieldTypes fieldType;

        private string comment = string.Empty;

        /// <summary>
        /// Gets or sets Reference Data Field Guid
        /// </summary>
        public Guid Uid 
        {
            get
            {
                return this.uid;
            }
            set 
            {
                // Notifies only when the value really changes, so assigning the same Guid again
                // raises no PropertyChanged.
                if (this.uid != value) 
                {
                    this.uid = value;
                    this.RaisePropertyChanged("Uid");
                }
            }
        }

        /// <summary>
        /// Gets or sets Reference Data Field Name
        /// </summary>
        public string FieldName 
        {
            get
            {
                return this.name;
            }
            set 
            {
                if (this.name != value) 
                {
                    this.name = value;
                    // The change is raised under "Name", not "FieldName", so listeners must watch
                    // for that string.
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets Reference Data Field Data Type
        /// </summary>
        public string FieldDataType 
        {
            get
            {
                return this.fieldDataType;
            }
            set
            {
                if (this.fieldDataType != value)
                {
                    this.fieldDataType = value;
                    this.RaisePropertyChanged("FieldDataType");
                }
            } 
        }

        /// <summary>
        /// Gets or sets Reference Data Field Description
        /// </summary>
        public string FieldDescription
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    // The change is raised under "Description", not "FieldDescription", so
                    // listeners must watch for that string.
                    this.RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Gets or sets Reference Data Field Length
        /// </summary>
        public int? FieldLength
        {
            get
            {
                return this.fieldLength;
            }
            set
            { 
                if (this.fieldLength != value)
                {
                    this.fieldLength = value;
                    this.RaisePropertyChanged("FieldLength");
                }
            }
        }
     
        /// <summary>
        /// Gets or sets Reference Data Field Type
        /// </summary>
        public ReferenceDataFieldTypes FieldType
        {
            get
            {
                return this.fieldType;
            }
            set
            {
                if (value != this.fieldType)
                {
                    this.fieldType = value;
                    this.RaisePropertyChanged("FieldType");
                }
            }
        }

        /// <summary>
        /// Gets or sets Reference Data Field Comment
        /// </summary>
        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                // The check uses the untrimmed value, so assigning " x " while "x" is stored still
                // stores "x" and raises Comment.
                if (value != this.comment)
                {
                    // Null stays null, and surrounding whitespace is never stored.
                    value = value?.Trim();
                    this.comment = value;
                    this.RaisePropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// Gets or sets RFQ Adapter Field Formula
        /// </summary>
        public string FieldFormula
        {
            get
            {
                return this.fieldFormula;
            }
            set
            {
                if (this.fieldFormula != value)
                {
                    this.fieldFormula = value;
                    this.RaisePropertyChanged("FieldFormula");
                }
            }
        }

        /// <summary>
        /// clone Method
        /// </summary>
        /// <returns>clone object of type ReferenceDataField</returns>
        public abstract ReferenceDataField Clone();
    }
    #endregion
}

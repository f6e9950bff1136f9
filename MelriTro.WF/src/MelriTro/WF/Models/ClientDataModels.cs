/*
 * Holds plain data carriers for workflow form processing: a named DataTable result, a form
 * validation outcome, two log marker strings, and a reference-data model extended with a unique
 * name and an XML data-connection node. None of these types calls another or shares state with it.
 * Callers fill them through constructors or setters and read them back unchanged.
 */
using System;
using System.Data;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;

namespace MelriTro.WF.Models
{
    public class DataConnectionResult
    {
        public string DataConnectionName { get; set; }
        public DataTable DataResult { get; set; }
    }

    public class FormValidatorResult
    {
        /// <summary>
        /// Status starts as OK, so a result made with the parameterless constructor reports success
        /// until a caller changes it.
        /// </summary>
        private FormValidatorStatus status = FormValidatorStatus.OK;
        private string message = null;
        /// <summary>
        /// Stays null unless the three-argument constructor or the setter assigns it, so readers
        /// must expect null rather than an empty array.
        /// </summary>
        private string[] errorFieldXPaths = null;

        public FormValidatorResult()
        {
            status = FormValidatorStatus.OK;
        }

        /// <summary>
        /// Leaves ErrorFieldXPaths null, which suits a failure that names no particular field.
        /// </summary>
        public FormValidatorResult(FormValidatorStatus theStatus, string theMessage)
        {
            status = theStatus;
            message = theMessage;
        }

        public FormValidatorResult(FormValidatorStatus theStatus, string theMessage, string[] theErrorFieldXPaths)
        {
            status = theStatus;
            message = theMessage;
            errorFieldXPaths = theErrorFieldXPaths;
        }

        /// <summary>
        /// Status
        /// </summary>
        public FormValidatorStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Message
        /// </summary>
        public String Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        /// <summary>
        /// Error field XPaths
        /// </summary>
        public String[] ErrorFieldXPaths
        {
            get
            {
                return errorFieldXPaths;
            }
            set
            {
                errorFieldXPaths = value;
            }
        }
    }
    public class WFConstants
    {
        public const string ENTERING = "Entering";
        public const string EXITING = "Exiting";
    }
    public class WFReferenceDataModel : ReferenceSchemaDataModel
    {
        public String UniqueName { get; set; }
        public System.Xml.XmlNode DataConnectionNode { get; set; }
    }
}

/*
 * Holds one TRANSACTION script entry. It keeps the script's file name plus the web service name,
 * description, republish flag and WSDL URL, all of which are serialized. It also keeps SAP
 * connection settings that are XmlIgnore and so exist only in memory. The path-taking constructors
 * keep only the file name, and the single-argument constructor derives the web service name from
 * it. Id, and equality by Id, come from GuidIdentifiableCommon, and the collection relies on that
 * equality for removal.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Talberen.Solution
{
    public class TransactionScript : GuidIdentifiableCommon, ITalberenScript
    {
        #region "Properties"

        /// <summary>
        /// Null until set. The parameterless constructor leaves it null, and the setter never puts
        /// it back to null or empty.
        /// </summary>
        private string _webServiceName;
        private string _webServiceDescription;
        private bool _rePublish;
        private string _wsdlUrl;
        private string _sapServer;
        private string _sapClient;
        private bool _systemPostOrDelegate;
        private string _systemPostUserName;
        /// <summary>
        /// Stores name of the TRANSACTION script. 
        /// TransactionScript class contains this string reference because
        /// of reusability of the code for different add-in architecture.
        /// </summary>
        private string _scriptName = string.Empty;

        #endregion

        #region "Constructors"

        /// <summary>
        /// For deserialization.
        /// </summary>
        public TransactionScript()
        {
        }

        public TransactionScript(string pfilePath, string pwebServiceName, string pwebServiceDescription, bool prePublish)
        {
            // Keeps only the file name, so "C:\Scripts\Order.txr" gives "Order.txr".
            _scriptName = Path.GetFileName(pfilePath);
            this.WebServiceName = pwebServiceName;
            this.WebServiceDescription = pwebServiceDescription;
            this.RePublish = prePublish;
            this.WsdlUrl = string.Empty;
        }

        /// <summary>
        /// The web service name defaults to the file name without its extension, so
        /// "C:\Scripts\Order.txr" gives "Order". The description is empty and RePublish is false.
        /// </summary>
        public TransactionScript(string filePath):
            this(
            filePath,                       // Transaction Script File Path
            Path.GetFileNameWithoutExtension(filePath), // Web Service Name
            string.Empty,                   // Web Service Description
            false)                          // Allow Web Service Over Write
        {
        }

        #endregion

        #region "ITalberenScript Implementation"

        /// <summary>
        /// ReadOnly(true) only blocks editing in a property grid. The public setter still changes
        /// the value, and the value is still serialized.
        /// </summary>
        [Category("TRANSACTION script")]
        [Description("Name of TRANSACTION script")]
        [ReadOnly(true)]
        public string ScriptName
        {
            get 
            {
                return _scriptName;
            }
            set 
            {
                _scriptName = value;
            }
        }

        [Category("TRANSACTION script")]
        [Description("Web Service Name")]
        public string WebServiceName
        {
            get 
            {
                return _webServiceName;
            }
            set 
            {
                // Null or empty input is ignored and the previous name is kept, so a derived name
                // cannot be cleared through this setter.
                if (!string.IsNullOrEmpty(value))
                {
                    _webServiceName = value;
                }
            }
        }

        [Category("TRANSACTION script")]
        [Description("Web Service Description")]
        public string WebServiceDescription
        {
            get 
            {
                return _webServiceDescription;
            }
            set 
            {
                _webServiceDescription = value;
            }
        }

        [Category("TRANSACTION script")]
        [Description("Allow overwriting Web Service of same name")]
        public bool RePublish
        {
            get 
            {
                return _rePublish;
            }
            set 
            {
                _rePublish = value;
            }
        }

        /// <summary>
        /// Browsable(false) hides it from the property grid, but without XmlIgnore it is still
        /// serialized.
        /// </summary>
        [Browsable(false)]
        [Category("TRANSACTION script")]
        [Description("URL of Web Service")]
        [ReadOnly(true)]
        public string WsdlUrl
        {
            get 
            {
                return _wsdlUrl;
            }
            set 
            {
                _wsdlUrl = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string SapServer
        {
            get
            {
                return _sapServer;
            }
            set
            {
                // The value is trimmed, so assigning null throws NullReferenceException. SapClient
                // and SystemPostUserName behave the same way.
                _sapServer = value.Trim();
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string SapClient
        {
            get
            {
                return _sapClient;
            }
            set
            {
                _sapClient = value.Trim();
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public bool SystemPostOrDelegate
        {
            get
            {
                return _systemPostOrDelegate;
            }
            set
            {
                _systemPostOrDelegate = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string SystemPostUserName
        {
            get
            {
                return _systemPostUserName;
            }
            set
            {
                _systemPostUserName = value.Trim();
            }
        }

        public string Publish()
        {
            return string.Empty;
        }

        #endregion
    }
}

/*
 * Describes one query script file and the web service settings used to publish it. The Category,
 * Description, ReadOnly and Browsable attributes control how each property appears in a property
 * grid. The constructors keep only the file name from the path and default the service name to
 * that name without its extension. Cache and timeout are coupled: turning caching off forces the
 * timeout to zero, and while caching is on, a timeout below 60 seconds is raised to 60.
 */
namespace Talberen.Solution
{
    using System;
    using System.ComponentModel;

    using System.Security.Permissions;
    using MelriTro.Solution;
    using System.Xml.Serialization;

    public class QueryScript : GuidIdentifiableCommon, ITalberenScript
    {
        private string _webServiceName;
        private string _webServiceDescription;
        private bool _rePublish;
        private string _wsdlUrl;
        private SystemUsageLevel _systemUsageLevel;
        private bool _enableCache;
        private int _timeout;
        private string _sapServer;
        private string _sapClient;
        private bool _systemPostOrDelegate;
        private string _systemPostUserName;
        /// <summary>
        /// Starts empty, so a script built with the parameterless constructor has a non-null name.
        /// </summary>
        private string _scriptName = string.Empty;

        public QueryScript()
        {
        }

        /// <summary>
        /// _timeout is assigned directly, bypassing the Timeout setter, so ptimeout is stored
        /// without the 60-second minimum.
        /// </summary>
        public QueryScript(string pfilePath, string pwebServiceName, string pwebServiceDescription, bool prePublish, SystemUsageLevel psystemUsageLevel, bool penableCache, int ptimeout)
        {
            _scriptName = System.IO.Path.GetFileName(pfilePath);
            // Goes through the setter, so a null or empty name leaves the field null.
            WebServiceName = pwebServiceName;
            WebServiceDescription = pwebServiceDescription;
            this.RePublish = prePublish;
            _systemUsageLevel = psystemUsageLevel;
            _enableCache = penableCache;
            _timeout = ptimeout;
            // The WSDL URL starts empty rather than null.
            WsdlUrl = string.Empty;
        }

        /// <summary>
        /// For "C:\scripts\orders.qsq", the script name is "orders.qsq" and the service name is
        /// "orders". The other settings default to no republish, low usage, no cache and a timeout
        /// of 0.
        /// </summary>
        public QueryScript(string filePath)
            : this(filePath, System.IO.Path.GetFileNameWithoutExtension(filePath), string.Empty, false, SystemUsageLevel.Low, false, 0)
        {
        }

        /// <summary>
        /// ReadOnly only blocks editing in the property grid; code can still assign the name.
        /// </summary>
        [Category("QUERY script")]
        [Description("Name of QUERY script")]
        [ReadOnly(true)]
        public string ScriptName
        {
            get { return _scriptName; }
            set { _scriptName = value; }
        }

        [Category("QUERY script")]
        [Description("Web Service Name")]
        public string WebServiceName
        {
            get { return _webServiceName; }
            set
            {
                // Null or empty values are ignored, and the previous name is kept.
                if (!string.IsNullOrEmpty(value))
                {
                    _webServiceName = value;
                }
            }
        }

        [Category("QUERY script")]
        [Description("Web Service Description")]
        public string WebServiceDescription
        {
            get { return _webServiceDescription; }
            set { _webServiceDescription = value; }
        }

        [Category("QUERY script")]
        [Description("Allow overwriting Web Service of same name")]
        public bool RePublish
        {
            get { return _rePublish; }
            set { _rePublish = value; }
        }

        [Category("QUERY script")]
        [Description("URL of Web Service")]
        [ReadOnly(true), Browsable(false)]
        public string WsdlUrl
        {
            get { return _wsdlUrl; }
            set
            {
                _wsdlUrl = value;
            }
        }

        [Category("QUERY script")]
        [Description("System Usage Level of the QUERY script")]
        public SystemUsageLevel SystemUsageLevel
        {
            get { return _systemUsageLevel; }
            set { _systemUsageLevel = value; }
        }

        [Category("QUERY script")]
        [Description("Enable cache")]
        public bool EnableCache
        {
            get { return _enableCache; }
            set
            {
                _enableCache = value;
                // Clearing the flag also resets Timeout through its setter. Turning it back on
                // leaves Timeout at 0 until it is set again.
                if (!_enableCache)
                {
                    Timeout = 0;
                }
            }
        }

        [Category("QUERY script")]
        [Description("Time out(in seconds) for Query caching. Timeout can be specified only if Query caching is allowed. Minimum value is 60 seconds.")]
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                // With caching on, -5 throws, 30 becomes 60 and 120 stays 120. With caching off,
                // any value, even a negative one, stores 0.
                if (_enableCache)
                {
                    if (value < 0)
                    {
                        throw new Exception("Invalid timeout value.");
                    }
                    else if (value < 60)
                    {
                        _timeout = 60;
                    }
                    else
                    {
                        _timeout = value;
                    }
                }
                else
                {
                    _timeout = 0;
                }
            }
        }

        /// <summary>
        /// The SAP and system-post settings are kept out of XML serialization and the property
        /// grid, so a deserialized script has them unset.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string SapServer
        {
            get { return _sapServer; }
            // The value is trimmed before storing, so assigning null throws
            // NullReferenceException. The same holds for SapClient and SystemPostUserName.
            set { _sapServer = value.Trim(); }
        }
        [XmlIgnore]
        [Browsable(false)]
        public string SapClient
        {
            get { return _sapClient; }
            set { _sapClient = value.Trim(); }
        }
        [XmlIgnore]
        [Browsable(false)]
        public bool SystemPostOrDelegate
        {
            get { return _systemPostOrDelegate; }
            set { _systemPostOrDelegate = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public string SystemPostUserName
        {
            get { return _systemPostUserName; }
            set { _systemPostUserName = value.Trim(); }
        }

        public string Publish()
        {
            return string.Empty;
        }
    }
}

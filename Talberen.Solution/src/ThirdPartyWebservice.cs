using System.ComponentModel;
using System.Xml.Serialization;
namespace Talberen.Solution
{
    /// <summary>
    /// Holds one external web service definition. FileName points at the stored WSDL copy, separate
    /// from the user-facing Name.
    /// </summary>
    public class ThirdPartyWebservice : GuidIdentifiableCommon, IThirdPartyWebservice
    {
        private string strName = string.Empty;
        private string strFileName = string.Empty;
        private string strURL = string.Empty;
        private bool isFile = false;
        private string strUserName = string.Empty;
        private string strPassword = string.Empty;
        private string strDomain = string.Empty;
        private bool isSpecifiedAccount = false;

        public ThirdPartyWebservice()
        {
        }
        public ThirdPartyWebservice(string pstrName, string pstrFileName, string pstrURL, bool isFile, string strUserName, string strPassword, string strDomain, bool isSpecifiedAccount)
        {
            // The constructor sets the name field directly, so unlike the Name setter it neither
            // trims it nor turns null into an empty string.
            this.strName = pstrName;
            this.strFileName = pstrFileName;
            this.strURL = pstrURL;
            this.isFile = isFile;
            this.UserName = strUserName;
            this.Password = strPassword;
            this.Domain = strDomain;
            this.isSpecifiedAccount = isSpecifiedAccount;
        }
        #region "IThirdPartyWebservice Implementation"
        [Category("Web Service")]
        [Description("Any Unique Name")]
        public string Name
        {
            get
            {
                return strName;
            }
            set
            {
                // Trims on assignment, so " svc " is stored as "svc". Null becomes an empty string
                // and never reaches the lookups that compare names.
                strName = (value == null) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// XmlIgnore keeps this derived value out of serialized output. It is rebuilt from Name
        /// each time it is read.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string PseudoName
        {
            get
            {
                /*
                 * WebService PseudoName
                  This Pseudo Name for Webservice is required so that the user sees only what he enters as WebService name in html.
                  This is because when user enters a name we derive the file name and save it in file system in
                  the form of 'name.wsdl'.
                  So when user enters a name say 'webservice1' it is saved in fileystem as 'webservice1.wsdl'
                  Now when user sees the same name in html he will also see the .wsdl at the end and would feel
                  unsure about what is the webservice name.
                 */
                return strName;
            }
        }


        [Browsable(false)]
        public string FileName
        {
            get
            {
                return strFileName;
            }
            set
            {
                strFileName = value;
            }
        }

        [Browsable(false)]
        public string URL
        {
            get
            {
                return strURL;
            }
            set
            {
                strURL = value;
            }
        }

        [Browsable(false)]
        public bool IsFile
        {
            get
            {
                return isFile;
            }
            set
            {
                isFile = value;
            }
        }

        /// <summary>
        /// UserName, Password, Domain and IsSpecifiedAccount are all XmlIgnore, so they are lost
        /// after an XML round trip and return to their field defaults.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string UserName
        {
            get
            {
                return strUserName;
            }
            set
            {
                strUserName = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string Password
        {
            get
            {
                return strPassword;
            }
            set
            {
                strPassword = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string Domain
        {
            get
            {
                return strDomain;
            }
            set
            {
                strDomain = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsSpecifiedAccount
        {
            get
            {
                return isSpecifiedAccount;
            }
            set
            {
                isSpecifiedAccount = value;
            }
        }
        #endregion
    }
}

/*
 * Declares the option enumerations shared by the SAP connector: how the SAP GUI is launched,
 * system kind, portal logon method and scheme, calling product, single sign-on type, RFC SDK kind,
 * logon type and GUI version. Members count up from zero unless a value is given.
 */
using Microsoft.Win32;
using System.Security.Cryptography.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Data.Common;
using Talberen.Common.SapConnectorApi.AutoLogon;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;


namespace Talberen.Common.SapConnectorApi
{
    //Custom Enums
    public enum LaunchGui
    {
        No,
        InForeground,
        InBackground
    }
    public enum SAPSystemTypes
    {
        CRM,
        ERP
    }
    public enum EPLogonUsing
    {
        None,
        Credentials,
        SPNego,
        Browser
    }
    public enum EPAuthScheme
    {
        None,
        EnterprisePortal,
        Siteminder,
        /// <summary>
        /// Custom is fixed at 20, so it keeps its value if members are added before it.
        /// </summary>
        Custom = 20
    }
    public enum CallingProduct
    {
        TRANSACTION,
        QUERY,
        SERVER,
        OTHER
    }
    public enum SSOType
    {
        Kerberos,
        X509,
        SAPSSO,
        Cybersafe
    }
    public enum RfcSdkType
    {
        None = 0,
        ClassicRfcSdk = 1,
        NWRfcSdk = 2,
        /// <summary>
        /// The values combine as flags: 3 is ClassicRfcSdk (1) together with NWRfcSdk (2).
        /// </summary>
        BothClassicAndNWRfcSdk = 3
    }
    public enum SapLogonType
    {
        SapIniLogon,
        SapAppServerLogon,
        SapMsgServerLogon
    }
    public enum SAPGuiVersion
    {
        None,
        Gui710,
        Gui720,
        Gui740
    }
}

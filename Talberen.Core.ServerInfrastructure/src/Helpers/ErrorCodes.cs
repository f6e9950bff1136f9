/*
 * Numeric error codes held as UInt16 constants in one static class. The values run without gaps
 * from 2000 to 2095, and each is used once, so every number maps back to exactly one name. Because
 * they are const, the numbers are copied into every assembly that reads them at compile time, so
 * changing a value needs those callers rebuilt.
 */
using System;

namespace Talberen.Core.ServerInfrastructure.Helpers
{
    public static class ErrorCodes
    {
        /// <summary>
        /// Each value is written out by hand and is one more than the line above, so inserting a
        /// name in the middle renumbers nothing by itself.
        /// </summary>
        public const UInt16 InvalidScriptType = 2000;
        public const UInt16 SheetNameEmpty = 2001;
        public const UInt16 ScriptPropUndefined = 2002;
        public const UInt16 DataStreamNull = 2003;
        public const UInt16 ValidateOff = 2004;
        /// <summary>
        /// Codes 2009 to 2022 name empty or missing parts of execution, logon, SAP system and
        /// run-flag settings.
        /// </summary>
        public const UInt16 ScriptNull = 2005;
        public const UInt16 TokenNotReceived = 2006;
        public const UInt16 FmRunFailed = 2007;
        public const UInt16 ScriptNotXMLForms = 2008;
        public const UInt16 ExecutionInfoEmpty = 2009;
        public const UInt16 ExecutionDataEmpty = 2010;
        public const UInt16 LogonInfoEmpty = 2011;
        public const UInt16 SAPSystemInfoEmpty = 2012;
        public const UInt16 SAPSystemInstanceNoEmpty = 2013;
        public const UInt16 SAPClientEmpty = 2014;
        public const UInt16 ERPSystemEmpty = 2015;
        public const UInt16 NoServerHost = 2016;
        public const UInt16 InadequateCredentials = 2017;
        public const UInt16 ServerCredentialsEmpty = 2018;
        public const UInt16 UserNameMissing = 2019;
        public const UInt16 TxrPerRunEmpty = 2020;
        public const UInt16 ValidateFlagEmpty = 2021;
        public const UInt16 WFMTraceFlagEmpty = 2022;
        /// <summary>
        /// Codes 2023 to 2034 cover mapping, file opening, pre-run checks and input files,
        /// including two files sharing a name.
        /// </summary>
        public const UInt16 MappedValueinvalid = 2023;
        public const UInt16 FieldMappingInvalid = 2024;
        public const UInt16 InvalidParams = 2025;
        public const UInt16 ScriptNotMappedWithExcel = 2026;
        public const UInt16 ErrorOpeningFile = 2027;
        public const UInt16 PreRunValidationUnsuccessful = 2028;
        public const UInt16 ErrorInRTVSync = 2029;
        public const UInt16 NoInputFiles = 2030;
        public const UInt16 InputFileNotProvided = 2031;
        public const UInt16 MultipleFileWithSameName = 2032;
        public const UInt16 DatastreamNotProvidedForInputFile = 2033;
        public const UInt16 ParametersMissingForExcelFile = 2034;
        /// <summary>
        /// Codes 2035 to 2042 belong to query settings; the max record setting has separate codes
        /// for text that is not numeric and for a negative number.
        /// </summary>
        public const UInt16 GetRecordsCountEmpty = 2035;
        public const UInt16 QueryParameterEmpty = 2036;
        public const UInt16 SAPServerInfoEmpty = 2037;
        public const UInt16 QueryTimeOutMissing = 2038;
        public const UInt16 QueryTimeOutNonNumeric = 2039;
        public const UInt16 EAQTNotSpecified = 2040;
        public const UInt16 MaxNumberOfRecordsHaveNonNumericValue = 2041;
        public const UInt16 NegativeMaxNumberOfRecords = 2042;
        /// <summary>
        /// Codes 2043 to 2050 pair incomplete logon details with general failures in policy checks,
        /// autorun, web service use and QueryLOV.
        /// </summary>
        public const UInt16 IncompleteLogonDetails = 2043;
        public const UInt16 ErrorInPolicyCheck = 2044;
        public const UInt16 ErrorInAutoRun = 2045;
        public const UInt16 ErrorInWebServiceConsumption = 2046;
        public const UInt16 TxPerRunNonNumeric = 2047;
        public const UInt16 ErrorInQueryLOV = 2048;
        public const UInt16 ScriptNameEmpty = 2049;
        public const UInt16 RunInfoXML = 2050;
        public const UInt16 ConnectObjectMissing = 2051;
        public const UInt16 NoRolesDefined = 2052;
        public const UInt16 InvalidLicense = 2053;
        public const UInt16 ShuttleRulenotexists = 2054;
        public const UInt16 ValidateNotInScript = 2055;
        public const UInt16 SiteIdentifierMissing = 2056;
        public const UInt16 DomainNameMissing = 2057;
        public const UInt16 RunLaterSettings = 2058;
        /// <summary>
        /// Start row, number of records and end row each get two codes: one for text that is not
        /// numeric and one for a negative value.
        /// </summary>
        public const UInt16 StartRowHasNonNumericValue = 2059;
        public const UInt16 NegativeStartRow = 2060;
        public const UInt16 NoOfRecordsHasNonNumericValue = 2061;
        public const UInt16 NegativeNoOfRecords = 2062;
        public const UInt16 EndRowHasNonNumericValue = 2063;
        public const UInt16 NegativeEndRow = 2064;
        /// <summary>
        /// Codes 2065 to 2071 name missing or invalid connection fields: server, user, password,
        /// Windows-auth flag, catalogue and table.
        /// </summary>
        public const UInt16 ServerValueMissing = 2065;
        public const UInt16 UserNameinConnMissing = 2066;
        public const UInt16 IsWindowsAuthMissing = 2067;
        public const UInt16 InvalidCatalogueValue = 2068;
        public const UInt16 InvalidIsWindowsAuth = 2069;
        public const UInt16 PasswordinConnMissing = 2070;
        public const UInt16 InvalidTableValue = 2071;
        /// <summary>
        /// Codes from here to 2092 mostly concern sign-on settings, with separate empty-field codes
        /// for the X509, SAPSSO and Cybersafe SNC variants.
        /// </summary>
        public const UInt16 SSODetailsEmpty = 2072;
        public const UInt16 EpurlDetailsEmpty = 2073;
        public const UInt16 SMUrldetailsEmpty = 2074;
        public const UInt16 SNCMyNameX509Empty = 2075;
        public const UInt16 SNCPartnerX509Empty = 2076;
        public const UInt16 SNCQOPX509Empty = 2077;
        public const UInt16 SapCredsMethodNotSupported = 2078;
        public const UInt16 WindowsCredsMethodNotSupported = 2079;
        public const UInt16 SSoTypeEmpty = 2080;
        public const UInt16 ValidateNotSupportedGuiScripting = 2081;
        public const UInt16 SapCredsNotSupportedF4 = 2082;
        /// <summary>
        /// These are separate numbers from InvalidScriptType at 2000, so a check that matches only
        /// 2000 does not catch them.
        /// </summary>
        public const UInt16 InvalidScriptType_Qs = 2083;
        public const UInt16 InvalidScriptType_Tx = 2084;
        public const UInt16 EmptyRequiredCriteria = 2085;
        public const UInt16 MultipleOkCodes_Tx = 2086;
        public const UInt16 SNCPartnerSAPSSOEmpty = 2087;
        public const UInt16 SNCQOPSAPSSOEmpty = 2088;
        public const UInt16 SNCPartnerCyberSafeEmpty = 2089;
        public const UInt16 SNCQOPCyberSafeEmpty = 2090;
        public const UInt16 SNCMyNameSapSsoEmpty = 2091;
        public const UInt16 SNCMyNameCyberSafeEmpty = 2092;
        public const UInt16 UserNotAuthorizationAttachDocument = 2093;
        public const UInt16 SheetCorruptedRepublish = 2094;
        /// <summary>
        /// The highest code in use is 2095.
        /// </summary>
        public const UInt16 ProtectedWBSructBackup = 2095;
    }
}

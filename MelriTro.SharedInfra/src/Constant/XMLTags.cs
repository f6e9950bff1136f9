/*
 * Supplies the element and attribute names used in the license XML, as string constants in one
 * struct that holds no instance data. Values starting with ns1: are qualified names whose prefix
 * must be bound to a namespace declared in the document, while unprefixed values name child
 * elements or attributes. Several members share a value, and some pairs differ only in letter
 * case; since XML names are case-sensitive, the exact string chosen decides which node matches.
 */
namespace MelriTro.SharedInfra.Constant
{
    /// <summary>
    /// Contains the tags used while building the license xml.
    /// </summary>
    public struct XMLTags
    {
        /// <summary>
        /// OrderInfoNode carries the ns1 prefix, while OrderInfo further down is the bare name
        /// "OrderInfo"; AccountInfoNode and AccountInfo are split the same way.
        /// </summary>
        public const string OrderInfoNode = "ns1:OrderInfo";

        public const string MD5Node = "ns1:MD5";

        public const string UserCreationAndLicenseAssignments = "ns1:UserCreationAndLicenseAssignments";

        public const string AccountInfoNode = "ns1:AccountInfo";

        /// <summary>
        /// The value is "FulfillmentContactEmail", not the member name, while
        /// FulfillmentContactName below holds "FulfillmentContactName".
        /// </summary>
        public const string FulfillmentContactNameNode = "FulfillmentContactEmail";

        public const string AccountNameNode = "Name";

        /// <summary>
        /// "CRMAccountId" here and "CRMAccountID" in CRMAccountID below differ only in the case of
        /// the last letter; LicenseIDNode and LicenseID, and CRMOrderIDNode and CRMOrderID, differ
        /// the same way.
        /// </summary>
        public const string CRMAccountIDNode = "CRMAccountId";

        public const string FulfillmentContactIsSuperAdminNode = "IsFCSuperAdmin";

        public const string LicenseIDNode = "LicenseId";

        public const string FCFunctionalArea = "FCFunctionalArea";

        public const string FCOrganizationalLevel = "FCOrganizationalLevel";

        public const string CRMOrderIDNode = "CRMOrderId";

        public const string IsOnPremiseOrder = "IsOnPremiseOrder";

        public const string Orders = "Orders";

        public const string OrderInfo = "OrderInfo";

        public const string FulfillmentContactName = "FulfillmentContactName";

        public const string AccountInfo = "AccountInfo";

        public const string AccountName = "AccountName";

        public const string CRMAccountID = "CRMAccountID";

        public const string FulfillmentContactIsSuperAdmin = "FulfillmentContactIsSuperAdmin";

        public const string OrderItem = "OrderItem";

        public const string NumberOfLicenses = "NumberOfLicenses";

        public const string Product = "Product";

        public const string LicenseType = "LicenseType";

        public const string StartDate = "StartDate";

        public const string ExpiryDate = "ExpiryDate";

        public const string MaintenanceExpiryDate = "MaintenanceExpiryDate";

        /// <summary>
        /// OrderItemtype holds "OrderItemtype", while OrderItemType further down is a separate
        /// member, because C# names are case-sensitive, and holds "Type".
        /// </summary>
        public const string OrderItemtype = "OrderItemtype";

        public const string Licenses = "Licenses";

        public const string License = "License";

        public const string LicenseID = "LicenseID";

        public const string Version = "Version";

        public const string CRMOrderID = "CRMOrderID";

        public const string FulfillmentContactFunctionalArea = "FulfillmentContactFunctionalArea";

        public const string FulfillmentContactOrganizationalLevel = "FulfillmentContactOrganizationalLevel";

        public const string OrderFromCRM = "ns1:OrderFromCRM";

        public const string OnPremiseLicensingNode = "ns1:OnPremiseLicensing";

        /// <summary>
        /// OnPremiseLicensingNode and this member hold different names, "ns1:OnPremiseLicensing"
        /// and "ns1:Licensing".
        /// </summary>
        public const string OnPremiseLicensingNodeV2 = "ns1:Licensing";

        public const string FoundationsNode = "ns1:Foundations";

        public const string FoundationNode = "ns1:Foundation";

        public const string ConnectToCRM = "ns1:ConnectToCRM";

        public const string OrderItems = "ns1:OrderItems";

        /// <summary>
        /// Three members hold "Type": this one, OnPremiseLicensesOrderType and FoundationType, so
        /// the value alone cannot tell which one was used.
        /// </summary>
        public const string OrderItemType = "Type";

        public const string NewLicenseWithMaintenance = "NewLicenseWithMaintenance";

        public const string NewLicense = "NewLicense";

        public const string NewLicenseMaintenanceOnly = "NewLicenseMaintenanceOnly";

        public const string ExpiryRenewal = "ExpiryRenewal";

        public const string MaintenanceRenewal = "MaintenanceRenewal";

        public const string ExpiryAndMaintenanceRenewal = "ExpiryAndMaintenanceRenewal";

        public const string EvaluationOrder = "EvaluationOrder";

        public const string MigrationPending = "MigrationPending";

        public const string UserEmail = "UserEmail";

        public const string OnPremiseLicensesOrderType = "Type";

        /// <summary>
        /// LicenseMoves near the end holds the same "ns1:Licenses", while Licenses above holds the
        /// unprefixed "Licenses".
        /// </summary>
        public const string OnPremiseLicensesNode = "ns1:Licenses";

        public const string FoundationActionNode = "Action";

        // Foundation node properties.

        public const string CentralWebFrontEnds = "CentralWebFrontEnds";

        public const string ServerWorkers = "ServerWorkers";

        public const string WorkflowWebFrontEnds = "WorkflowWebFrontEnds";

        public const string Environment = "Environment";

        public const string FoundationType = "Type";

        /// <summary>
        /// Users and User carry the ns1 prefix, while the names after them, Email through
        /// O365DomainName, are unprefixed.
        /// </summary>
        public const string Users = "ns1:Users";

        public const string User = "ns1:User";

        public const string Email = "Email";

        public const string FirstName = "FirstName";

        public const string LastName = "LastName";

        public const string DisplayName = "DisplayName";

        public const string SAPUserName = "SAPUserName";

        public const string PhoneNumber = "PhoneNumber";

        public const string Features = "Features";

        public const string TargetEnvironment = "TargetEnvironment";

        public const string LicenseCode = "LicenseCode";

        public const string AllowedInstances = "AllowedInstances";

        public const string Metadata = "Metadata";

        public const string O365DomainName = "O365DomainName";

        /// <summary>
        /// In this last group, AccountChangeInfo, CRMToConnect, OnPremiseUpdate, LicenseMoves and
        /// Settings are ns1-prefixed, and the rest are plain names.
        /// </summary>
        public const string AccountChangeInfo = "ns1:AccountChangeInfo";
        public const string CRMToConnect = "ns1:CRMToConnect";
        public const string CRMCustomerId = "CRMCustomerId";
        public const string OldCustomerName = "OldCustomerName";
        public const string NewCustomerName = "NewCustomerName";
        public const string ModifiedBy = "ModifiedBy";
        public const string IdpType = "IdpType";
        public const string IdpMetadata = "IdpMetadata";
        public const string OnPremiseUpdate = "ns1:OnPremiseUpdate";
        public const string LicenseMoves = "ns1:Licenses";
        public const string Settings = "ns1:Settings";


    }
}

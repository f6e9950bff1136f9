using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace MelriTro.DAL
{
	/// <summary>
	/// Model.
	/// </summary>
	[Table("ActivationCode")]
	public class ActivationCode
	{
		/// <summary>
		/// Activation Code ID.
		/// </summary>
		[Key]
		public Guid ActivationCodeId { get; set; }

		/// <summary>
		/// Code.
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// Tenant ID.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public Tenant Tenant { get; set; }

		/// <summary>
		/// State.
		/// </summary>
		public byte State { get; set; }

		/// <summary>
		/// Summary.
		/// </summary>
		public string Summary { get; set; }

		/// <summary>
		/// Type.
		/// </summary>
		public byte Type { get; set; }

		/// <summary>
		/// Order XML.
		/// </summary>
		public string OrderXML { get; set; }

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedOn { get; set; }

		/// <summary>
		/// Activated date.
		/// </summary>
		public DateTime ActivatedOn { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedOn { get; set; }

		/// <summary>
		/// Activated by.
		/// </summary>
		public Guid ActivatedBy { get; set; }

		/// <summary>
		/// Modified by.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Activated by user.
		/// </summary>
		public virtual User ActivatedByUser { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("Capability")]
	public class Capability
	{
		/// <summary>
		/// Capability ID.
		/// </summary>
		[Key]
		public Guid CapabilityId { get; set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Is enabled.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Base weight.
		/// </summary>
		public short BaseWeight { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("Foundation")]
	public class Foundation
	{
		/// <summary>
		/// Foundation id.
		/// </summary>
		[Key]
		public Guid FoundationId { get; set; }

		/// <summary>
		/// CRM license id.
		/// </summary>
		public string CRMLicenseId { get; set; }

		/// <summary>
		/// Meta data.
		/// </summary>
		public string Metadata { get; set; }

		/// <summary>
		/// Environment type.
		/// </summary>
		public byte EnvironmentType { get; set; }

		/// <summary>
		/// Type.
		/// </summary>
		public byte Type { get; set; }

		/// <summary>
		/// Association identifier.
		/// </summary>
		public string AssociationIdentifier { get; set; }

		/// <summary>
		/// Instance name.
		/// </summary>
		public string InstanceName { get; set; }

		/// <summary>
		/// User context.
		/// </summary>
		public string UserContext { get; set; }

		/// <summary>
		/// License ID.
		/// </summary>
		public Guid LicenseId { get; set; }

		/// <summary>
		/// License.
		/// </summary>
		[ForeignKey("LicenseId")]
		public virtual License License { get; set; }

		/// <summary>
		/// Foundation binding.
		/// </summary>
		public ICollection<FoundationBinding> FoundationBinding { get; set; }

		/// <summary>
		/// Modified by.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Custom meta data.
		/// </summary>
		public string CustomMetadata { get; set; }

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public Guid CreatedBy { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("FoundationBinding")]
	public class FoundationBinding
	{
		/// <summary>
		/// Foundation binding Id.
		/// </summary>
		[Key]
		public Guid FoundationBindingId { get; set; }

		/// <summary>
		/// Foundation.
		/// </summary>
		public Foundation Foundation { get; set; }

		/// <summary>
		/// License.
		/// </summary>
		public License License { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("License")]
	public class License
	{
		/// <summary>
		/// License Id.
		/// </summary>
		[Key]
		public Guid LicenseId { get; set; }

		/// <summary>
		/// CRM license Id.
		/// </summary>
		public string CRMLicenseId { get; set; }

		/// <summary>
		/// Product Id.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		/// Product.
		/// </summary>
		public Product Product { get; set; }

		/// <summary>
		/// License Type Id.
		/// </summary>
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// License Type.
		/// </summary>
		public LicenseType LicenseType { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public Tenant Tenant { get; set; }

		/// <summary>
		/// Order Item Id.
		/// </summary>
		public Guid OrderItemId { get; set; }

		/// <summary>
		/// Order Item.
		/// </summary>
		public virtual OrderItem OrderItem { get; set; }

		/// <summary>
		/// License Owner Id.
		/// </summary>
		public Guid LicenseOwnerId { get; set; }

		/// <summary>
		/// License Owner.
		/// </summary>
		public virtual User LicenseOwner { get; set; }

		/// <summary>
		/// User Id.
		/// </summary>
		public Guid? UserId { get; set; }

		/// <summary>
		/// User.
		/// </summary>
		public virtual User User { get; set; }

		/// <summary>
		/// Features.
		/// </summary>
		public int Features { get; set; }

		/// <summary>
		/// License Code.
		/// </summary>
		public string LicenseCode { get; set; }

		/// <summary>
		/// Tenant Name.
		/// </summary>
		public string TenantName { get; set; }

		/// <summary>
		/// Order number.
		/// </summary>
		public string OrderNumber { get; set; }

		/// <summary>
		/// Allowed moves.
		/// </summary>
		public long AllowedMoves { get; set; }

		/// <summary>
		/// Start date.
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Expiry date.
		/// </summary>
		public DateTime ExpiryDate { get; set; }

		/// <summary>
		/// Maintenance expiry date.
		/// </summary>
		public DateTime MaintenanceExpDate { get; set; }

		/// <summary>
		/// Is enabled.
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Is assigned.
		/// </summary>
		public bool IsAssigned { get; set; }

		/// <summary>
		/// Is blocked.
		/// </summary>
		public bool IsBlocked { get; set; }

		/// <summary>
		/// Is deactivated.
		/// </summary>
		public bool IsDeactivated { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public string CreatedBy { get; set; }

		/// <summary>
		/// Modified by.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Creation version.
		/// </summary>
		public string CreationVersion { get; set; }

		/// <summary>
		/// Latest version.
		/// </summary>
		public string LatestVersion { get; set; }

		/// <summary>
		/// Renewal notification date.
		/// </summary>
		public DateTime RenewalNotificationDate { get; set; }

		/// <summary>
		/// Capabilities.
		/// </summary>
		public long? Capabilities { get; set; }

		/// <summary>
		/// Product family Id.
		/// </summary>
		public Guid ProductFamilyId { get; set; }

		/// <summary>
		/// Product family.
		/// </summary>
		public virtual ProductFamily ProductFamily { get; set; }

		/// <summary>
		/// Row Version.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	public class LicenseProductAndTypeEntity
	{
		/// <summary>
		/// Product Id.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		/// Product.
		/// </summary>
		public string Product { get; set; }

		/// <summary>
		/// License Type Id.
		/// </summary>
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// License Type.
		/// </summary>
		public string LicenseType { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	public class LicenseProductAndTypeCountEntity
	{
		/// <summary>
		/// Product name.
		/// </summary>
		public string ProductName { get; set; }

		/// <summary>
		/// License type name.
		/// </summary>
		public string LicenseTypeName { get; set; }

		/// <summary>
		/// Total license count.
		/// </summary>
		public int TotalLicenseCount { get; set; }

		/// <summary>
		/// Available license count.
		/// </summary>
		public int AvailableLicenseCount { get; set; }

		/// <summary>
		/// Product Id.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		/// License type ID.
		/// </summary>
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// Is assigned.
		/// </summary>
		public bool IsAssigned { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("LicenseAssignment")]
	public class LicenseAssignment
	{
		/// <summary>
		/// License Assignment Id.
		/// </summary>
		[Key]
		public Guid LicenseAssignmentId { get; set; }

		/// <summary>
		/// License.
		/// </summary>
		public License License { get; set; }

		/// <summary>
		/// Assignment date.
		/// </summary>
		public DateTime AssignmentDate { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("LicenseMovesLog")]
	public class LicenseMovesLog
	{
		/// <summary>
		/// License Moves Log Id.
		/// </summary>
		[Key]
		public Guid LicenseMovesLogId { get; set; }

		/// <summary>
		/// License Id.
		/// </summary>
		public License License { get; set; }

		/// <summary>
		/// Log date.
		/// </summary>
		public DateTime LogDate { get; set; }

		/// <summary>
		/// Moves.
		/// </summary>
		public long Moves { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public string CreatedBy { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("LicenseType")]
	public class LicenseType
	{
		/// <summary>
		/// License Type id.
		/// </summary>
		[Key]
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// CRM license type.
		/// </summary>
		public string CRMLicenseType { get; set; }

		/// <summary>
		/// Is evaluation.
		/// </summary>
		public bool IsEvaluation { get; set; }

		/// <summary>
		/// Has no expiry.
		/// </summary>
		public bool HasNoExpiry { get; set; }

		/// <summary>
		/// Has absolute expiry.
		/// </summary>
		public bool HasAbsoluteExpiry { get; set; }

		/// <summary>
		/// Has usage day limit.
		/// </summary>
		public bool HasUsageDaysLimit { get; set; }

		/// <summary>
		/// Usage day limit.
		/// </summary>
		public long UsageDaysLimit { get; set; }

		/// <summary>
		/// Description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Metadata.
		/// </summary>
		public string Metadata { get; set; }

		/// <summary>
		/// Creation date.  
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Licenses.
		/// </summary>
		public virtual ICollection<License> Licenses { get; set; }

		/// <summary>
		/// Order items.
		/// </summary>
		public virtual ICollection<OrderItem> OrderItems { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("LicenseUsageStatus")]
	public class LicenseUsageStatus
	{
		/// <summary>
		/// License Usage Status Id.
		/// </summary>
		[Key]
		public Guid LicenseUsageStatusId { get; set; }

		/// <summary>
		/// Product Name.
		/// </summary>
		public string ProductName { get; set; }

		/// <summary>
		/// Client signature.
		/// </summary>
		public string ClientSignature { get; set; }

		/// <summary>
		/// Client IP.
		/// </summary>
		public string ClientIP { get; set; }

		/// <summary>
		/// Client version.
		/// </summary>
		public string ClientVersion { get; set; }

		/// <summary>
		/// Session count.
		/// </summary>
		public long SessionCount { get; set; }

		/// <summary>
		/// License.
		/// </summary>
		public License License { get; set; }

		/// <summary>
		/// Checkout time.
		/// </summary>
		public DateTimeOffset CheckoutTime { get; set; }

		/// <summary>
		/// Last Heartbeat Instance.
		/// </summary>
		public DateTimeOffset LastHeartbeatInstance { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("[LicenseDetails]")]
	public class LicenseDetails
	{
		/// <summary>
		/// License Id.
		/// </summary>
		[Key]
		public Guid LicenseId { get; set; }

		/// <summary>
		/// User Id.
		/// </summary>
		public Guid? UserId { get; set; }

		/// <summary>
		/// License Owner Id.
		/// </summary>
		public Guid LicenseOwnerId { get; set; }

		/// <summary>
		/// Product name.
		/// </summary>
		public string ProductName { get; set; }

		/// <summary>
		/// Product Id.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		/// License Type name.
		/// </summary>
		public string LicenseTypeName { get; set; }

		/// <summary>
		/// License Type Id.
		/// </summary>
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// Owner User name.
		/// </summary>
		public string OwnerUserName { get; set; }

		/// <summary>
		/// Assigne name.
		/// </summary>
		public string AssigneName { get; set; }

		/// <summary>
		/// Start date.
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Expiry date.
		/// </summary>
		public DateTime ExpiryDate { get; set; }

		/// <summary>
		/// Maintenance expirty date.
		/// </summary>
		public DateTime MaintenanceExpDate { get; set; }

		/// <summary>
		/// Allowed moves.
		/// </summary>
		public long AllowedMoves { get; set; }

		/// <summary>
		/// CRM License Id.
		/// </summary>
		public string CRMLicenseId { get; set; }

		/// <summary>
		/// Module.
		/// </summary>
		public string Module { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// MOdified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("Order")]
	public class Order
	{
		/// <summary>
		/// Order Id.
		/// </summary>
		[Key]
		public Guid OrderId { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public virtual Tenant Tenant { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// CRM Order Id.
		/// </summary>
		public string CRMOrderId { get; set; }

		/// <summary>
		/// User Id.
		/// </summary>
		public Guid UserId { get; set; }

		/// <summary>
		/// UserLink.
		/// </summary>		
		[ForeignKey("UserId")]
		public virtual User FulfillmentContact { get; set; }

		/// <summary>
		/// Is FC Super admin.
		/// </summary>
		public bool IsFCSuperAdmin { get; set; }

		/// <summary>
		/// Is ffulfilled.
		/// </summary>
		public bool IsFulfilled { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public string CreatedBy { get; set; }

		/// <summary>
		/// Modified by.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Order date.
		/// </summary>
		public DateTime OrderDate { get; set; }

		/// <summary>
		/// Is for evaluation.
		/// </summary>
		public bool ForEvaluation { get; set; }

		/// <summary>
		/// Order items.
		/// </summary>
		public ICollection<OrderItem> OrderItems { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("OrderArchive")]
	public class OrderArchive
	{
		/// <summary>
		/// Order Archive ID.
		/// </summary>
		[Key]
		public Guid OrderArchiveId { get; set; }
		
		/// <summary>
		/// Order XML text.
		/// </summary>
		public string OrderXmlText { get; set; }

		/// <summary>
		/// Customer name.
		/// </summary>
		public string CustomerName { get; set; }

		/// <summary>
		/// Is created.
		/// </summary>
		public bool IsCreated { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public string CreatedBy { get; set; }

		/// <summary>
		/// Created date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Tenant id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public Tenant Tenant { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("OrderItem")]
	public class OrderItem
	{
		/// <summary>
		/// Order Item Id.
		/// </summary>
		[Key]
		public Guid OrderItemId { get; set; }

		/// <summary>
		/// Order Id.
		/// </summary>
		public Guid OrderId { get; set; }

		/// <summary>
		/// Order.
		/// </summary>
		public virtual Order Order { get; set; }

		/// <summary>
		/// Product Id.
		/// </summary>
		public Guid ProductId { get; set; }

		/// <summary>
		/// Product.
		/// </summary>
		public Product Product { get; set; }

		/// <summary>
		/// License Type Id.
		/// </summary>
		public Guid LicenseTypeId { get; set; }

		/// <summary>
		/// License Type.
		/// </summary>
		public LicenseType LicenseType { get; set; }

		/// <summary>
		/// Number Of Licenses.
		/// </summary>
		public long NumberOfLicenses { get; set; }

		/// <summary>
		/// Available Licenses Count.
		/// </summary>
		public long AvailableLicensesCount { get; set; }

		/// <summary>
		/// Start Date.
		/// </summary>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Expiry Date.
		/// </summary>
		public DateTime ExpiryDate { get; set; }

		/// <summary>
		/// Maintenance Expiry Date.
		/// </summary>
		public DateTime MaintenanceExpDate { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public string CreatedBy { get; set; }

		/// <summary>
		/// Modified By.
		/// </summary>
		public string ModifiedBy { get; set; }

		/// <summary>
		/// Created date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Temp order item Id.
		/// </summary>
		public virtual int TempOrderItemId { get; set; }

		/// <summary>
		/// Licenses.
		/// </summary>
		public ICollection<License> Licenses { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("Package")]
	public class Package
	{
		/// <summary>
		/// Package Id.
		/// </summary>
		[Key]
		public Guid PackageId { get; set; }

		/// <summary>
		/// Product.
		/// </summary>
		public Product Product { get; set; }

		/// <summary>
		/// Package content.
		/// </summary>
		public ICollection<PackageContent> PackageContent { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("PackageContent")]
	public class PackageContent
	{
		/// <summary>
		/// Package Content Id.
		/// </summary>
		[Key]
		public Guid PackageContentId { get; set; }

		/// <summary>
		/// Product.
		/// </summary>
		public Product Product { get; set; }

		/// <summary>
		/// Package.
		/// </summary>
		public Package Package { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("Product")]
	public class Product
	{
		/// <summary>
		/// Product Id.
		/// </summary>
		[Key]
		public Guid ProductId { get; set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// CRM Product Name.
		/// </summary>
		public string CRMProductName { get; set; }

		/// <summary>
		/// Product URL.
		/// </summary>
		public string ProductURL { get; set; }

		/// <summary>
		/// Version.
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Is Foundation.
		/// </summary>
		public bool IsFoundation { get; set; }

		/// <summary>
		/// On premise mode mask.
		/// </summary>
		public int OnPremiseModeMask { get; set; }

		/// <summary>
		/// Run log SP name.
		/// </summary>
		public string RunLogSPName { get; set; }

		/// <summary>
		/// Is package.
		/// </summary>
		public bool IsPackage { get; set; }

		/// <summary>
		/// Is Add On.
		/// </summary>
		public bool IsAddOn { get; set; }

		/// <summary>
		/// Add on parent Id.
		/// </summary>
		public Guid? AddOnParentId { get; set; }

		/// <summary>
		/// Add on parent.
		/// </summary>
		public Product AddOnParent { get; set; }

		/// <summary>
		/// Base version.
		/// </summary>
		public string BaseVersion { get; set; }

		/// <summary>
		/// Creation date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Licenses.
		/// </summary>
		public virtual ICollection<License> Licenses { get; set; }

		/// <summary>
		/// Order items.
		/// </summary>
		public virtual ICollection<OrderItem> OrderItems { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("ProductFamily")]
	public class ProductFamily
	{
		/// <summary>
		/// Product Family Id.
		/// </summary>
		[Key]
		public Guid ProductFamilyId { get; set; }

		/// <summary>
		/// Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// LIcenses.
		/// </summary>
		public virtual ICollection<License> Licenses { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("SystemConfiguration")]
	public class SystemConfiguration
	{
		/// <summary>
		/// System configuration Id.
		/// </summary>
		[Key]
		public Guid SystemConfigurationId { get; set; }

		/// <summary>
		/// Configuration key.
		/// </summary>
		[MaxLength(100)]
		public string ConfigKey { get; set; }

		/// <summary>
		/// Configuration value.
		/// </summary>
		public string ConfigValue { get; set; }

		/// <summary>
		/// Configuration category.
		/// </summary>
		public string Category { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("UG_TenantLicConfiguration")]
	public class TenantLicConfiguration : BaseModel
	{
		/// <summary>
		/// Tenant Lic Configuration Id.
		/// </summary>
		[Key]
		public Guid TenantLicConfigurationId { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public virtual Tenant Tenant { get; set; }

		/// <summary>
		/// License move period.
		/// </summary>
		public long LicenseMovePeriod { get; set; }

		/// <summary>
		/// Allowed license moves.
		/// </summary>
		public long AllowedLicenseMoves { get; set; }

		/// <summary>
		/// Client login lease.
		/// </summary>
		public string ClientLoginLease { get; set; }

		/// <summary>
		/// Ignore CRM customer id.
		/// </summary>
		public bool IgnoreCRMCustomerId { get; set; }

		/// <summary>
		/// Concurrent sessions limit.
		/// </summary>
		public long ConcurrentSessionsLimit { get; set; }

		/// <summary>
		/// is other domains allowed.
		/// </summary>
		public bool IsOtherDomainsAllowed { get; set; }

		/// <summary>
		/// Privacy option value.
		/// </summary>
		public long PrivacyOptionValue { get; set; }

		/// <summary>
		/// Cloud privacy option value.
		/// </summary>
		public long CloudPrivacyOptionValue { get; set; }

		/// <summary>
		/// Is secure mode.
		/// </summary>
		public bool IsSecureMode { get; set; }

		/// <summary>
		/// On premise mode.
		/// </summary>
		public int OnPremiseMode { get; set; }

		/// <summary>
		/// SMTP configuration.
		/// </summary>
		public string SMTPConfiguration { get; set; }

		/// <summary>
		/// LDAP settings.
		/// </summary>
		public string LDAPSettings { get; set; }

		/// <summary>
		/// Admin threshold.
		/// </summary>
		public int TalberenAdminThreshold { get; set; }
	}



	/// <summary>
	/// Model.
	/// </summary>
	[Table("ApplicationMaster")]
	public class ApplicationMaster
	{
		/// <summary>
		/// Key.
		/// </summary>
		[Key]
		public string Key { get; set; }

		/// <summary>
		/// Value.
		/// </summary>
		public string Value { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	[Table("ApplicationDefaults")]
	public class ApplicationDefaults : BaseModel
	{
		/// <summary>
		/// Application defaults Id.
		/// </summary>
		[Key]
		public Guid ApplicationDefaultsId { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		[Required]
		[Index("Unique_Teamspace_User", 6, IsUnique = true)]
		public Guid TenantId { get; set; }

		/// <summary>
		/// Teamspace Id.
		/// </summary>
		[Index("Unique_Teamspace_User", 1, IsUnique = true)]
		public Guid? TeamspaceId { get; set; }

		/// <summary>
		/// User Id.
		/// </summary>
		[Index("Unique_Teamspace_User", 2, IsUnique = true)]
		public Guid? UserId { get; set; }

		/// <summary>
		/// Solution Id.
		/// </summary>
		public Guid? SolutionId { get; set; }

		/// <summary>
		/// Resource type.
		/// </summary>
		[Index("Unique_Teamspace_User", 5, IsUnique = true)]
		public byte ResourceType { get; set; }

		/// <summary>
		/// Scope.
		/// </summary>
		[Index("Unique_Teamspace_User", 7, IsUnique = true)]
		public byte Scope { get; set; }

		/// <summary>
		/// Key Category.
		/// </summary>
		[Index("Unique_Teamspace_User", 3, IsUnique = true)]
		public byte KeyCategory { get; set; }

		/// <summary>
		/// Key.
		/// </summary>
		[StringLength(50)]
		[Index("Unique_Teamspace_User", 4, IsUnique = true)]
		public string Key { get; set; }

		/// <summary>
		/// Key Value.
		/// </summary>
		public string KeyValue { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public virtual Tenant Tenant { get; set; }

		/// <summary>
		/// Teamspace.
		/// </summary>
		public virtual TeamSpace TeamSpace { get; set; }

		/// <summary>
		/// User.
		/// </summary>
		public virtual User User { get; set; }

		/// <summary>
		/// Row version.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	public class ApplicationDefaultsForWorkflow
	{
		/// <summary>
		/// Application defaults Id.
		/// </summary>
		[Key]
		public Guid ApplicationDefaultsId { get; set; }

		/// <summary>
		/// Tenant Id.
		/// </summary>
		public Guid TenantId { get; set; }

		/// <summary>
		/// Teamspace Id.
		/// </summary>
		public Guid? TeamspaceId { get; set; }

		/// <summary>
		/// User Id.
		/// </summary>
		public Guid? UserId { get; set; }

		/// <summary>
		/// Solution Id.
		/// </summary>
		public Guid? SolutionId { get; set; }

		/// <summary>
		/// Resource type.
		/// </summary>
		public byte ResourceType { get; set; }

		/// <summary>
		/// Scope.
		/// </summary>
		public byte Scope { get; set; }

		/// <summary>
		/// Key Category.
		/// </summary>
		public byte KeyCategory { get; set; }

		/// <summary>
		/// Key.
		/// </summary>
		[StringLength(50)]
		public string Key { get; set; }

		/// <summary>
		/// Key Value.
		/// </summary>
		public string KeyValue { get; set; }

		/// <summary>
		/// Tenant.
		/// </summary>
		public virtual Tenant Tenant { get; set; }

		/// <summary>
		/// Teamspace.
		/// </summary>
		public virtual TeamSpace TeamSpace { get; set; }

		/// <summary>
		/// User.
		/// </summary>
		public virtual User User { get; set; }

		/// <summary>
		/// Not present on ApplicationDefaults. These name columns exist only on this unmapped
		/// shape, so rows carrying them cannot be saved back through the ApplicationDefaults table.
		/// </summary>
		public string Libraryname { get; set; }

		/// <summary>
		/// Read alongside SolutionId. It stays null when the source supplies no matching name.
		/// </summary>
		public string Solutionname { get; set; }

		/// <summary>
		/// Unbounded text, unlike Key, which is limited to 50 characters by [StringLength].
		/// </summary>
		public string KeyDetails { get; set; }
	}

	/// <summary>
	/// Model.
	/// </summary>
	public abstract class BaseModel
	{
		/// <summary>
		/// Created date.
		/// </summary>
		public DateTime CreatedDate { get; set; }

		/// <summary>
		/// Modified by.
		/// </summary>
		public Guid? ModifiedBy { get; set; }

		/// <summary>
		/// Modified date.
		/// </summary>
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Created by.
		/// </summary>
		public Guid? CreatedBy { get; set; }
	}
}

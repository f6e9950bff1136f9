namespace MelriTro.DAL
{
    /// <summary>Repository for ActDef; the common operations come from IRepository.</summary>
    public interface IActDefRepository : IRepository<ActDef>
    {
    }

    /// <summary>Repository for ApplicationMaster; the common operations come from IRepository.</summary>
    public interface IApplicationMasterRepository : IRepository<ApplicationMaster>
    {
    }

    /// <summary>Repository for ASSIGNMENT_LifeCycle; the common operations come from IRepository.</summary>
    public interface IAssignmentLifeCycleRepository : IRepository<ASSIGNMENT_LifeCycle>
    {
    }

    /// <summary>Repository for Capability; the common operations come from IRepository.</summary>
    public interface ICapabilityRepository : IRepository<Capability>
    {
    }

    /// <summary>Repository for DataItemAccessUsers; the common operations come from IRepository.</summary>
    public interface IDataItemAccessRepository : IRepository<DataItemAccessUsers>
    {
    }

    /// <summary>Repository for DataModelValidation; the common operations come from IRepository.</summary>
    public interface IDataModelValidationRepository : IRepository<DataModelValidation>
    {
    }

    /// <summary>Repository for FR_FileInfo_ReferenceSchemaInfo; the common operations come from IRepository.</summary>
    public interface IDataStoreColumnRepository : IRepository<Entities.FR_FileInfo_ReferenceSchemaInfo>
    {
    }

    /// <summary>Repository for DeletedMarkedObjects; the common operations come from IRepository.</summary>
    public interface IDeletedMarkedObjectsRepository : IRepository<DeletedMarkedObjects>
    {
    }

    /// <summary>Repository for Department; the common operations come from IRepository.</summary>
    public interface IDepartmentRepository : IRepository<Department>
    {
    }

    /// <summary>Repository for FR_FileBlob_ScriptFiles; the common operations come from IRepository.</summary>
    public interface IFileBlobScriptRepository : IRepository<Entities.FR_FileBlob_ScriptFiles>
    {
    }

    /// <summary>Repository for FR_MetaInfo_ScriptFiles; the common operations come from IRepository.</summary>
    public interface IFileMetaInfoScriptFileRepository : IRepository<Entities.FR_MetaInfo_ScriptFiles>
    {
    }

    /// <summary>Repository for Foundation; the common operations come from IRepository.</summary>
    public interface IFoundationRepository : IRepository<Foundation>
    {
    }

    /// <summary>Repository for HostDetails; the common operations come from IRepository.</summary>
    public interface IHostDetailsRepository : IRepository<HostDetails>
    {
    }

    /// <summary>Repository for FR_Image; the common operations come from IRepository.</summary>
    public interface IImageRepository : IRepository<Entities.FR_Image>
    {
    }

    /// <summary>Repository for LicenseDetails; the common operations come from IRepository.</summary>
    public interface ILicenseDetailsRepository : IRepository<LicenseDetails>
    {
    }

    /// <summary>Repository for LicenseMovesLog; the common operations come from IRepository.</summary>
    public interface ILicenseMoveLogRepository : IRepository<LicenseMovesLog>
    {
    }

    /// <summary>Repository for LicenseType; the common operations come from IRepository.</summary>
    public interface ILicenseTypeRepository : IRepository<LicenseType>
    {
    }

    /// <summary>Repository for Locale; the common operations come from IRepository.</summary>
    public interface ILocaleRepository : IRepository<Locale>
    {
    }

    /// <summary>Repository for OrderArchive; the common operations come from IRepository.</summary>
    public interface IOrderArchiveRepository : IRepository<OrderArchive>
    {
    }

    /// <summary>Repository for OrderItem; the common operations come from IRepository.</summary>
    public interface IOrderItemRepository : IRepository<OrderItem>
    {
    }

    /// <summary>Repository for Order; the common operations come from IRepository.</summary>
    public interface IOrderRepository : IRepository<Order>
    {
    }

    /// <summary>Repository for OutOfOfficeDelegation; the common operations come from IRepository.</summary>
    public interface IOutOfOfficeDelegationRepository : IRepository<OutOfOfficeDelegation>
    {
    }

    /// <summary>Repository for ProductFamily; the common operations come from IRepository.</summary>
    public interface IProductFamilyRepository : IRepository<ProductFamily>
    {
    }

    /// <summary>Repository for Product; the common operations come from IRepository.</summary>
    public interface IProductRepository : IRepository<Product>
    {
    }

    /// <summary>Repository for SystemConfiguration; the common operations come from IRepository.</summary>
    public interface ISystemConfigurationRepository : IRepository<SystemConfiguration>
    {
    }

    /// <summary>Repository for AppTemplate; the common operations come from IRepository.</summary>
    public interface ITemplateRepository : IRepository<Entities.AppTemplate>
    {
    }

    /// <summary>Repository for TimeZone; the common operations come from IRepository.</summary>
    public interface ITimeZoneRepository : IRepository<TimeZone>
    {
    }

    /// <summary>Repository for Title; the common operations come from IRepository.</summary>
    public interface ITitleRepository : IRepository<Title>
    {
    }

    /// <summary>Repository for UserProfile; the common operations come from IRepository.</summary>
    public interface IUserProfileRepository : IRepository<UserProfile>
    {
    }

    /// <summary>Repository for WFTypeLookup; the common operations come from IRepository.</summary>
    public interface IWFTypeLookupRepository : IRepository<WFTypeLookup>
    {
    }

    /// <summary>Repository for FR_ZipFiles; the common operations come from IRepository.</summary>
    public interface IZipFileRepository : IRepository<Entities.FR_ZipFiles>
    {
    }
}

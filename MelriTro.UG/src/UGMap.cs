/*
 * Builds one shared AutoMapper configuration that converts between the request and response models
 * and the data-layer entities, mostly in both directions. The static constructor runs the
 * configuration method once, before any static member is first used, and that method stores the
 * finished mapper in the public static field. Callers then read that field to convert objects.
 * Most maps rely on AutoMapper matching members by name; where names differ or a conversion is
 * needed, an explicit rule renames the member, casts a stored number to an enum, or turns JSON
 * text into an object and back.
 */
using AutoMapper;
using System;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.UG
{
    public static class UGMap
    {
        /// <summary>
        /// Holds the mapper built by AutoMapUGModelToEntity. Reading this field starts the static
        /// constructor first, so it is already set when read. A later call to
        /// AutoMapUGModelToEntity replaces it with a new mapper.
        /// </summary>
        public static IMapper mapper = null;
        /// <summary>
        /// Building the configuration here means it happens once per application domain, and no
        /// caller has to call AutoMapUGModelToEntity before using the mapper.
        /// </summary>
        static UGMap()
        {
            AutoMapUGModelToEntity();
        }


        /// <summary>
        /// Every map is registered inside the one configuration block below. A map added anywhere
        /// else would not be part of the mapper this method creates.
        /// </summary>
        public static void AutoMapUGModelToEntity()
        {
            var config = new MapperConfiguration(cfg =>
            {

                // A map with no rules copies members whose names match. No configuration check
                // runs in this method, so a destination member with no matching source member
                // keeps its default value.
                cfg.CreateMap<UserModel, User>();
                // Each available product is turned into a per-user product entry, with the
                // product's Name becoming ProductName.
                cfg.CreateMap<AvailableProductProjection, ProductTypeForUser>()
                    .ForMember(destinationMember => destinationMember.ProductName, opt => opt.MapFrom(src => src.Name))
                    .ForMember(destinationMember => destinationMember.ProductId, opt => opt.MapFrom(src => src.ProductId));
                // The creator and modifier names come from the related users' FirstName. Group
                // maps use DisplayName instead. AutoMapper handles nulls along these MapFrom
                // chains, so a missing CreatedByUser or ModifiedByUser gives a null name rather
                // than an exception.
                cfg.CreateMap<User, UserModel>().
                 ForMember(destinationMember => destinationMember.CreatedByDisplayName, opt => opt.MapFrom(src => src.CreatedByUser.FirstName))
                 .ForMember(destinationMember => destinationMember.ModifiedByDisplayName, opt => opt.MapFrom(src => src.ModifiedByUser.FirstName));
                cfg.CreateMap<TeamSpaceModel, TeamSpace>();
                // TenantId is named explicitly, but the other TeamSpaceModel members are filled by
                // name matching.
                cfg.CreateMap<TeamSpace, TeamSpaceModel>().ForMember(dest => dest.TenantId, opt => opt.MapFrom(src => src.TenantId));
                cfg.CreateMap<TeamSpace_Model, TeamSpace>();
                cfg.CreateMap<AddAuthorizationFieldDefault, AuthorizationField>();
                cfg.CreateMap<BaseTeamspace_Model, TeamSpace>();
                cfg.CreateMap<UpdateUserModel, User>();
                cfg.CreateMap<User, UpdateUserModel>();
                cfg.CreateMap<User, UsersForRoleModel>();
                cfg.CreateMap<UserModel, UsersForRoleModel>();
                cfg.CreateMap<UsersForPermission, UsersForRoleModel>();
                cfg.CreateMap<CreateUserModel, User>();
                cfg.CreateMap<UsersForPermission, UserAuthModel>();
                cfg.CreateMap<CreatePolicyModel, Policy>();
                // The model's Status fills the entity's State. The reverse map on the next line
                // casts the stored State back to ActivationProcessState, so the two maps make a
                // round trip.
                cfg.CreateMap<GetActivationCodeModel, ActivationCode>().ForMember(dest => dest.State, opt => opt.MapFrom(src => src.Status));
                cfg.CreateMap<ActivationCode, GetActivationCodeModel>().ForMember(dest => dest.Status, opt => opt.MapFrom(src => (ActivationProcessState)src.State));
                // PolicyType is stored as a plain number on the entity and is cast to
                // EnumPolicyType here and in the GetPolicyModel map.
                cfg.CreateMap<Policy, CreatePolicyModel>().ForMember(dest => dest.PolicyType, opt => opt.MapFrom(src => (EnumPolicyType)src.PolicyType));
                cfg.CreateMap<GetPolicyModel, Policy>();
                // The PolicySchedules collection is mapped element by element, using the schedule
                // map registered just below. Without that map, AutoMapper could not convert the
                // list.
                cfg.CreateMap<Policy, GetPolicyModel>().ForMember(dest => dest.PolicyRuleStringValue, opt => opt.MapFrom(src => src.PolicyRule))
                .ForMember(dest => dest.PolicyType, opt => opt.MapFrom(src => (EnumPolicyType)src.PolicyType))
                .ForMember(dest => dest.ServerType, opt => opt.MapFrom(src => (MelriTro.SharedInfra.Enums.EnumServerType)src.ServerType))
                .ForMember(dest => dest.PolicySchedules, opt => opt.MapFrom(src => src.PolicySchedules));
                // Both namespaces define a PolicySchedule type, so both sides are qualified. Keep
                // the pairing exactly as written: TimeFrom and TimeTo take the start and end
                // times, while FromTime and ToTime take the offsets.
                cfg.CreateMap<DAL.PolicySchedule, SharedInfra.Models.PolicySchedule>()
                    .ForMember(dest => dest.TimeFrom, opt => opt.MapFrom(src => src.PolicyStartTime))
                    .ForMember(dest => dest.TimeTo, opt => opt.MapFrom(src => src.PolicyEndTime))
                    .ForMember(dest => dest.ToTime, opt => opt.MapFrom(src => src.ToOffset))
                    .ForMember(dest => dest.FromTime, opt => opt.MapFrom(src => src.FromOffset))
                    .ForMember(dest => dest.AccessType, opt => opt.MapFrom(src => (EnumPolicyScheduleType)src.PolicyScheduleType));
                cfg.CreateMap<User, CreateUserModel>();
                cfg.CreateMap<CreateTenantParam, CreateTenantParamDal>();
                // Unlike the User map, creator and modifier names here come from DisplayName.
                cfg.CreateMap<Group, GetGroupModel>().ForMember(destinationMember => destinationMember.CreatedByDisplayName, opt => opt.MapFrom(src => src.CreatedByUser.DisplayName))
                    .ForMember(destinationMember => destinationMember.ModifiedByDisplayName, opt => opt.MapFrom(src => src.ModifiedByUser.DisplayName));
                cfg.CreateMap<CreateGroupModel, Group>();
                cfg.CreateMap<UpdateGroupModel, Group>();
                cfg.CreateMap<GetGroupModel, Group>();
                cfg.CreateMap<Group, UpdateGroupModel>();
                cfg.CreateMap<Group, CreateGroupModel>();
                cfg.CreateMap<SAPServerConfigurationPost, SapServerConfiguration>();
                cfg.CreateMap<SAPServerConfigurationPut, SapServerConfiguration>();
                cfg.CreateMap<ApplicationDefaults, CreateApplicationDefaults>();
                cfg.CreateMap<CreateApplicationDefaults, ApplicationDefaults>();
                // CategoryDetails names the key KeyName, but ApplicationDefaults calls it Key, so
                // the name is changed on the way in.
                cfg.CreateMap<CategoryDetails, ApplicationDefaults>()
                    .ForMember(dest => dest.Key, opt => opt.MapFrom(src => src.KeyName))
                    .ForMember(dest => dest.KeyValue, opt => opt.MapFrom(src => src.KeyValue));
                cfg.CreateMap<CreateDepartmentModel, Department>();
                cfg.CreateMap<Department, Department_Model>();
                cfg.CreateMap<TitlePost, Title>();
                cfg.CreateMap<Title, Title_Model>();
                // This is the reverse renaming: KeyCategory becomes Category and Key becomes
                // KeyName for the returned model.
                cfg.CreateMap<ApplicationDefaults, GetApplicationDefaults>()
                    .ForMember(dest => dest.Category, opt => opt.MapFrom(src => src.KeyCategory))
                    .ForMember(dest => dest.KeyName, opt => opt.MapFrom(src => src.Key))
                    .ForMember(dest => dest.KeyValue, opt => opt.MapFrom(src => src.KeyValue));
                cfg.CreateMap<GetApplicationDefaults, ApplicationDefaults>();
                cfg.CreateMap<GetInfraNodedetails, InfraNodeDetails>();
                cfg.CreateMap<GetInfraServicedetails, InfraServiceDetails>();
                // TenantName and TeamSpaceName are read from the Tenant and TeamSpace objects
                // linked to the entity, so those objects must be loaded for the names to be
                // filled.
                cfg.CreateMap<ApplicationDefaults, GetWorkflowDefaults>()
                    .ForMember(dest => dest.Category, opt => opt.MapFrom(src => src.KeyCategory))
                    .ForMember(dest => dest.KeyName, opt => opt.MapFrom(src => src.Key))
                    .ForMember(dest => dest.KeyValue, opt => opt.MapFrom(src => src.KeyValue))
                    .ForMember(dest => dest.TenantName, opt => opt.MapFrom(src => src.Tenant.CRMTenantName))
                    .ForMember(dest => dest.TeamSpaceName, opt => opt.MapFrom(src => src.TeamSpace.Name));
                cfg.CreateMap<GetWorkflowDefaults, ApplicationDefaults>();
                cfg.CreateMap<ApplicationDefaults, UpdateApplicationDefaults>();
                cfg.CreateMap<UpdateApplicationDefaults, ApplicationDefaults>();
                // Field names differ completely between the stored preferences and the
                // run-preference model. For example, GenSavetoCENTRAL goes to SaveToFoundation,
                // and each AllowDesktopScheduling_ variant goes to its own query flag.
                cfg.CreateMap<PreferenceModel, GetRunPreference>()
                    .ForMember(dest => dest.SaveToFoundation,
                    opt => opt.MapFrom(src => src.GenSavetoCENTRAL))
                    .ForMember(dest => dest.EnableAdaptiveThrottling,
                    opt => opt.MapFrom(src => src.GenEnableAdaptiveQueryThrottling))
                    .ForMember(dest => dest.TransactionScriptRunReasonRequired,
                    opt => opt.MapFrom(src => src.GenRunTransactionScriptreasonrequired))
                    .ForMember(dest => dest.DesktopScheduling,
                    opt => opt.MapFrom(src => src.AllowDesktopScheduling))
                    .ForMember(dest => dest.ScheduleChangesSetting,
                    opt => opt.MapFrom(src => src.GenAllowScheduleWithChangedSettings))
                    .ForMember(dest => dest.ExcelQuery,
                    opt => opt.MapFrom(src => src.AllowDesktopScheduling_Excel))
                    .ForMember(dest => dest.XMLQuery,
                    opt => opt.MapFrom(src => src.AllowDesktopScheduling_Xml))
                    .ForMember(dest => dest.AccessQuery,
                    opt => opt.MapFrom(src => src.AllowDesktopScheduling_Access))
                    .ForMember(dest => dest.TextQuery,
                    opt => opt.MapFrom(src => src.AllowDesktopScheduling_Text));
                // This mirrors the map above, one pair at a time. A field added to one direction
                // must also be added here, or it will be lost on a round trip.
                cfg.CreateMap<GetRunPreference, PreferenceModel>()
                    .ForMember(dest => dest.GenSavetoCENTRAL,
                    opt => opt.MapFrom(src => src.SaveToFoundation))
                    .ForMember(dest => dest.GenEnableAdaptiveQueryThrottling,
                    opt => opt.MapFrom(src => src.EnableAdaptiveThrottling))
                    .ForMember(dest => dest.GenRunTransactionScriptreasonrequired,
                    opt => opt.MapFrom(src => src.TransactionScriptRunReasonRequired))
                    .ForMember(dest => dest.AllowDesktopScheduling,
                    opt => opt.MapFrom(src => src.DesktopScheduling))
                    .ForMember(dest => dest.GenAllowScheduleWithChangedSettings,
                    opt => opt.MapFrom(src => src.ScheduleChangesSetting))
                    .ForMember(dest => dest.AllowDesktopScheduling_Excel,
                    opt => opt.MapFrom(src => src.ExcelQuery))
                    .ForMember(dest => dest.AllowDesktopScheduling_Xml,
                    opt => opt.MapFrom(src => src.XMLQuery))
                    .ForMember(dest => dest.AllowDesktopScheduling_Access,
                    opt => opt.MapFrom(src => src.AccessQuery))
                    .ForMember(dest => dest.AllowDesktopScheduling_Text,
                    opt => opt.MapFrom(src => src.TextQuery));
                cfg.CreateMap<PreferenceModel, GetDesignPreference>();
                cfg.CreateMap<GetDesignPreference, PreferenceModel>();
                cfg.CreateMap<Tenant, TenantDto>();

                // The connection detail object is stored as JSON text. The connection type is
                // converted with Convert.ToSByte, which throws OverflowException for values
                // outside the signed-byte range instead of wrapping around.
                cfg.CreateMap<SapCredsPost, SapCreds>()
                   .ForMember(dest => dest.ConnectionDetail, src => src.MapFrom(c => Newtonsoft.Json.JsonConvert.SerializeObject(c.ConnectionDetail)))
                   .ForMember(dest => dest.ConnectionType, src => src.MapFrom(c => Convert.ToSByte(c.ConnectionType)));

                // Reads back what the SapCredsPost map wrote. The JSON text becomes a
                // ConnectionDetail again, and the stored type number is converted to a
                // SapCredsType by ConverttoCredsType.
                cfg.CreateMap<SapCreds, SapCredsGet>()
                   .ForMember(dest => dest.ConnectionDetail, src => src.MapFrom(c => Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectionDetail>(c.ConnectionDetail)))
                   .ForMember(dest => dest.CredsType, src => src.MapFrom(c => ConverttoCredsType(c.ConnectionType)));


                cfg.CreateMap<TeamSpaceIdProjection, TeamSpaceProjection>();
                // The logon and authentication options are kept as JSON text. A null column gives
                // a null object, and otherwise the text is parsed into the options class.
                cfg.CreateMap<SapServerConfiguration, SAPServerConfigurationGet>()
                    .ForMember(dest => dest.LogonOptions, opt => opt.MapFrom(src => src.LogonOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<LogonOptions>(src.LogonOptions) : null))
                    .ForMember(dest => dest.AuthOptions, opt => opt.MapFrom(src => src.AuthOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<AuthOptions>(src.AuthOptions) : null));
                // LogonOptions and AuthOptions are parsed from their JSON text the same way as for
                // the single-item model, with a null column mapping to a null object.
                cfg.CreateMap<SapServerConfiguration, SAPServerConfigurationGetAll>()
                    .ForMember(dest => dest.LogonOptions, opt => opt.MapFrom(src => src.LogonOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<LogonOptions>(src.LogonOptions) : null))
                    .ForMember(dest => dest.AuthOptions, opt => opt.MapFrom(src => src.AuthOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<AuthOptions>(src.AuthOptions) : null));
                // The projection also carries both options as JSON text, so the same null-checked
                // parsing is used.
                cfg.CreateMap<MelriTro.DAL.Projections.SAPProjection, SAPServerConfigurationGet>()
                    .ForMember(dest => dest.LogonOptions, opt => opt.MapFrom(src => src.LogonOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<LogonOptions>(src.LogonOptions) : null))
                    .ForMember(dest => dest.AuthOptions, opt => opt.MapFrom(src => src.AuthOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<AuthOptions>(src.AuthOptions) : null));
                // The configuration model also holds the options as text, and they are parsed the
                // same way for the list result.
                cfg.CreateMap<SAPServerConfigurationModel, SAPServerConfigurationGetAll>()
                    .ForMember(dest => dest.LogonOptions, opt => opt.MapFrom(src => src.LogonOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<LogonOptions>(src.LogonOptions) : null))
                    .ForMember(dest => dest.AuthOptions, opt => opt.MapFrom(src => src.AuthOptions != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<AuthOptions>(src.AuthOptions) : null));

                // Role fields are renamed in both directions: RoleDescription becomes Description
                // and RoleId becomes RoleID. The map on the next line reverses this.
                cfg.CreateMap<RoleModel, RoleMask>()
                   .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.RoleDescription))
                   .ForMember(dest => dest.RoleID, opt => opt.MapFrom(src => src.RoleId))
                   .ForMember(dest => dest.RoleName, opt => opt.MapFrom(src => src.RoleName))
                   .ForMember(dest => dest.RoleCodeName, opt => opt.MapFrom(src => src.RoleCodeName));
                cfg.CreateMap<RoleMask, RoleModel>()
                   .ForMember(dest => dest.RoleDescription, opt => opt.MapFrom(src => src.Description))
                   .ForMember(dest => dest.RoleId, opt => opt.MapFrom(src => src.RoleID))
                   .ForMember(dest => dest.RoleName, opt => opt.MapFrom(src => src.RoleName))
                   .ForMember(dest => dest.RoleCodeName, opt => opt.MapFrom(src => src.RoleCodeName));

                cfg.CreateMap<UserTeamspaces, UserTeamspacesModel>();
                cfg.CreateMap<UserTeamspacesModel, UserTeamspaces>();
                cfg.CreateMap<User, UserAuthModel>();
                cfg.CreateMap<UserAuthModel, User>();
                cfg.CreateMap<LicenseProductAndTypeEntity, LicenseProductAndType>();

                cfg.CreateMap<OutOfOfficeDelegationModel, OutOfOfficeDelegation>();

                cfg.CreateMap<OutOfOfficeDelegation, OutOfOfficeDelegationModel>();
            });
            // The mapper is created from the finished configuration and assigned in one step, so
            // the field never holds a mapper that is only partly configured.
            mapper = config.CreateMapper();
        }

        /// <summary>
        /// Turns the stored number into its text and parses that text as an enum name or number.
        /// For example, 2 becomes "2", which parses to the SapCredsType member with value 2. A
        /// numeric string parses even when no member has that value. A null input gives an empty
        /// string, the parse fails, and the result stays at the zero value of SapCredsType.
        /// </summary>
        private static SapCredsType ConverttoCredsType(byte? connectionType)
        {
            SapCredsType result = 0;
            // The return value of TryParse is not checked. On failure the out value is set to
            // zero, so the method returns the zero member instead of throwing.
            Enum.TryParse(connectionType.ToString(), out result);
            return result;
        }
    }
}

-- Stand-in for the FinX database (FinxDB, SQL Server): not that database. The configuration and permission rows the FinX server
-- reads at start and at sign-in, added by the SQLite replacement to a new file (FinxSqliteDatabase).
-- The bus's queue endpoints (022 reads them by message type; Mono has no MSMQ, so their hosts don't open here).
INSERT INTO "SystemConfiguration" ("SystemConfigurationId", "ConfigKey", "ConfigValue", "Category") VALUES
  ('6a0f4a8e-1c52-4b0e-9d4b-0c2b8f3f6a01', 'InfraUpdate', 'net.msmq://localhost/private/InfraUpdate', 'Queue'),
  ('6a0f4a8e-1c52-4b0e-9d4b-0c2b8f3f6a02', 'WorkFlowCallback', 'net.msmq://localhost/private/WorkFlowCallback', 'Queue'),
  ('6a0f4a8e-1c52-4b0e-9d4b-0c2b8f3f6a38', 'WorkFlow', 'net.msmq://localhost/private/WorkFlow', 'Queue'),
  ('6a0f4a8e-1c52-4b0e-9d4b-0c2b8f3f6a03', 'DeleteFinxFR', 'net.msmq://localhost/private/DeleteFinxFR', 'Queue');
-- The sign-in's settings (014 AuthCommonFunc): lifetimes in minutes, the request's allowed age in ticks (5 minutes).
INSERT INTO "IdentityConfiguration" ("TenantId", "Key", "Value") VALUES
  ('00000000-0000-0000-0000-000000000000', 'ExpiryForWindowsLoginInMinutes', '480'),
  ('00000000-0000-0000-0000-000000000000', 'ExpiryForJwtTokenInMinutes', '60'),
  ('00000000-0000-0000-0000-000000000000', 'RequestDurationAllowed', '3000000000'),
  ('00000000-0000-0000-0000-000000000000', 'RandomizeHeaders', '0'),
  ('00000000-0000-0000-0000-000000000000', 'EncryptHeaders', '1');
-- The key pair the client encrypts its headers with (sign-in hands out one at random). Made for this stand-in only.
INSERT INTO "UG_Identifiers" ("Id", "PublicIdentifier", "PrivateIdentifier", "PublicXmlIdentifier") VALUES
  ('95a832f7-266c-4de9-b5ca-33b99e4eac88', '1Zma9htOyPPmPvhn8b7BV6yCMklz6j/ILXnFNz5SbFLWA+HBHpwAHdi8/BrdkCdwU+GzL9RnmNMhj11q2MiU1vM4pPsuc1w10hFojS8W1U2ybT6CuDywoezr1PD8eOpEwxcF63NA6XoUiwq42lK2/WO7riKf3c3ikMeHLZV2iOhVGgSymEC7bgfEskEvtbWW2n9I4JpkA8B6Cjk+wOFu9y0la9fj10gHAV4Rly54WvItXNV+OmifEL3KF3QBc2wP7EwhvmWmcd94YzScfVSmT1mgVD8bOrrTOOuQhGxVKcs/ItHSbZUZvu6vg2uDfWwMIUAwyGCChNkmJBEfSECLqQ==',
   '<RSAKeyValue><Modulus>1Zma9htOyPPmPvhn8b7BV6yCMklz6j/ILXnFNz5SbFLWA+HBHpwAHdi8/BrdkCdwU+GzL9RnmNMhj11q2MiU1vM4pPsuc1w10hFojS8W1U2ybT6CuDywoezr1PD8eOpEwxcF63NA6XoUiwq42lK2/WO7riKf3c3ikMeHLZV2iOhVGgSymEC7bgfEskEvtbWW2n9I4JpkA8B6Cjk+wOFu9y0la9fj10gHAV4Rly54WvItXNV+OmifEL3KF3QBc2wP7EwhvmWmcd94YzScfVSmT1mgVD8bOrrTOOuQhGxVKcs/ItHSbZUZvu6vg2uDfWwMIUAwyGCChNkmJBEfSECLqQ==</Modulus><Exponent>AQAB</Exponent><P>7kv9SDmJAqm5ixFm/gyIjlXA7to07vr1l724hc0isT6/9ihouBf3OcI75DZOyfpm6yfMTSWq7KIPiBV7mS0PHTWjiYnTHn7I/KE9JcFPtXYvs5D4ayyIfx6DnjTA5fwXW0DdId0hORI6xbqJ9IfsADZZleNBBZtTAsd1AXcEuyc=</P><Q>5Xfsax4XxdNoFL4YIJxDVxQVwlEWFmryfwcamh5toWOOyrA+mzgCSOlW3B2TuNz+y5rjRZfTWMT2vazE51N/IqAvlsUVYlsYtq30gP9BlSfKA/wzpChEDDiNqIRYxhei697FdoC8JXfMLjc/MYromcXY47wSCalBK3IUOm0oBK8=</Q><DP>QMe3myLI9EhfgEbC0N1nYgo94LDBIxZmHVIeD4GspLKCTNC/Zwxc0P7UeT2qPY4s3FB9YZuT07BauIvehc2SBkbGpmUpV2jwCn1quhDLMnFmllIatkfs82HANgnxRpQ5ZT1E4CfVGEa0Y3xKdIdeyM/9mpmk23lWH7NJQ5SvXJE=</DP><DQ>Xw7v7Gv58yShsD4TZqb1KoSSgv3uRXkmXcMGnSPPzJSemY6rUMfCAoxPRD4obON31cajMbg0gEiP4oFIzH+FYkWzkSSxuB3+veaQLEQR2gUypbX7epyHm/xtiorQ77bo8gdGC9JGnsri1Z5jWlWuB82zDJxjaIcqDSJkCNQhSNc=</DQ><InverseQ>P4NSc6y0etuZBQzZnaW8oIbnpON0UTDnAYAobovS0fjYiPPn9F2oUTpQin8mZ032GN4DyegDZ5NbVeXYF9l1nf9ZuBEsM3nQJDFsRawNJ+RCSu5zAOz2VzVpleptMN0i2lDhyNlcO2k8/p/als6xdNqvU9upzlwH9ZL5vLLSQjI=</InverseQ><D>iO4QviahageZGdMq53mu/mJzkIMwEQJUdHq0qAaG1jSASDrID7RYCsov1LnwQYJW6x8sPMRAqWLoB70OSuzDJc0ECheQHpoFUqagTKncTF+ju46wRCV74kI8qOTYJTehXyN6Qwc+nK4LT1tPR35xGp196lL+AzYCQWf3y4weUgLa9PUXnzkqh64yBT/9qDaD7sHVh4DbGftnIE0oBP4bWHi9JvKiJGt8QHe3n5mpSWyZd5ZJkWm2kys3ZVtAFfGGfXGTLwKeQAKJ/ZssJ5dhR6NBWaVnIj6PzESgu/xAswmrxHbZFMxm8bKAtwrMMhHmNcTGH0YlFRVhjPMSHcznBQ==</D></RSAKeyValue>',
   '<RSAKeyValue><Modulus>1Zma9htOyPPmPvhn8b7BV6yCMklz6j/ILXnFNz5SbFLWA+HBHpwAHdi8/BrdkCdwU+GzL9RnmNMhj11q2MiU1vM4pPsuc1w10hFojS8W1U2ybT6CuDywoezr1PD8eOpEwxcF63NA6XoUiwq42lK2/WO7riKf3c3ikMeHLZV2iOhVGgSymEC7bgfEskEvtbWW2n9I4JpkA8B6Cjk+wOFu9y0la9fj10gHAV4Rly54WvItXNV+OmifEL3KF3QBc2wP7EwhvmWmcd94YzScfVSmT1mgVD8bOrrTOOuQhGxVKcs/ItHSbZUZvu6vg2uDfWwMIUAwyGCChNkmJBEfSECLqQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>');
-- The schema a plug-in's XML is validated against when it is registered (028 ServerConfigurationService): a root <Plugin>.
INSERT INTO "WFTypeLookup" ("Id", "Name", "ValidateSchema") VALUES
  ('3f1e9b52-7c4d-4a86-b0d2-5e8f1a6c9d07', 'Plugin', '<xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema"><xs:element name="Plugin" /></xs:schema>');
-- The permission bits (014 EnumAuthorization's single bits, one row a bit), which the view UserPermissionMaskDetails
-- splits a role's mask into (FinxDB.views.sql).
INSERT INTO "PermissionMask" ("Permissions", "Mask") VALUES
  ('ManageUserAndGroups', 1), ('ViewUserAndGroups', 2), ('ManageTenant', 4), ('AccessTenant', 8), ('AccessTeamspace', 16),
  ('ManageTeamspaceConfiguration', 32), ('ViewTeamspaceConfiguration', 64), ('ViewUsageReports', 128), ('ViewLicenseReport', 256),
  ('ManageLicense', 512), ('Create', 1024), ('Review', 2048), ('View', 4096), ('Abort', 8192), ('Manage', 16384),
  ('AccessContent', 32768), ('SystemPostDesigner', 65536), ('QueryDDA', 131072);
-- The roles the code names (014 EnumRoles, with the masks its checks combine; 025 RoleNames.TeamspaceUser is the role a
-- new group gets on its teamspace; Visitor/Auditor as 019 SolutionService names it), given to groups on an SSID by GroupRoleMap.
INSERT INTO "RoleMask" ("RoleID", "RoleName", "RoleCodeName", "Description", "Mask") VALUES
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e501', 'TenantAdmin', 'TenantAdmin', 'Tenant administrator', 197631),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e502', 'TenantUser', 'TenantUser', 'Tenant user', 8),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e503', 'TeamSpaceUser', 'TeamSpaceUser', 'Teamspace user', 24),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e504', 'CentralApplicationAdmin', 'CentralApplicationAdmin', 'Application administrator', 197627),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e505', 'EnterpriseLicenseAdmin', 'EnterpriseLicenseAdmin', 'Licence administrator', 795),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e506', 'Visitor/Auditor', 'Visitor/Auditor', 'Visitor, auditor', 474),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e507', 'Owner', 'Owner', 'Owner', 61440),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e508', 'Designer', 'Designer', 'Designer', 5120),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e509', 'DesignReviewer', 'DesignReviewer', 'Design reviewer', 6144),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e510', 'Creator', 'Creator', 'Creator', 1024),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e511', 'Reviewer', 'Reviewer', 'Reviewer', 2048),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e512', 'Viewer', 'Viewer', 'Viewer', 36864),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e513', 'QueryDDA', 'QueryDDA', 'Query DDA', 131096),
  ('8e1f0a52-3b6c-4d7e-9f80-a1b2c3d4e514', 'SystemPostDesigner', 'SystemPostDesigner', 'System post designer', 65560);
-- ==== UG ====
-- The mail-template files a new tenant's master templates are read from (027 TenantService: bin\Resources\<FileName>.json).
INSERT INTO "SystemConfiguration" ("SystemConfigurationId", "ConfigKey", "ConfigValue", "Category") VALUES
  ('6a0f4a8e-1c52-4b0e-9d4b-0c2b8f3f6a04', 'SupportedMailLanguage', '[{"FileName":"MailTemplates_en","LanguageId":1033}]', 'Mail');
-- FinxDB's master mail templates of each tenant (the model's MasterTemplate, which no set of the context holds), with the
-- columns of dbo.EmailTemplateConfiguration that CreateDefaultMasterMailTemplates stores: teamspace creation copies them.
CREATE TABLE "MasterMailTemplateConfiguration" ("TemplateId" uniqueidentifier NOT NULL PRIMARY KEY, "Name" nvarchar, "CodeName" nvarchar,
  "Value" nvarchar, "LanguageId" integer NOT NULL, "State" tinyint, "Subject" nvarchar, "Description" nvarchar, "TenantId" uniqueidentifier NOT NULL,
  "AppType" smallint NOT NULL, "CanDelete" bit NOT NULL);
-- The permissions the code checks by name through GetUserPermission that are no single bit of EnumAuthorization: a user
-- may make a teamspace the default one when he may open it (TeamspaceCreation: AccessTeamspace, 16), and reassign tasks in
-- bulk when he may manage the teamspace's configuration (CanUseBulkReassignment: ManageTeamspaceConfiguration, 32); and those
-- WF checks through CheckPermissionOnParameter: complete or reassign another's task when he may manage the data item
-- (Manage_Data_File, DataItemManage: Manage, 16384), cancel another's process when he may abort it (Cancel_A_Task: Abort, 8192).
INSERT INTO "PermissionMask" ("Permissions", "Mask") VALUES ('TeamspaceCreation', 16), ('CanUseBulkReassignment', 32),
  ('Manage_Data_File', 16384), ('DataItemManage', 16384), ('Cancel_A_Task', 8192);
-- ==== UG ====
-- The product's master values of the tenant settings 027 copies to a tenant that has none (GetGlobalApplicationDefaultByKey):
-- each in the plainest form its readers take (LogsSettings as 025's LogSettings, an empty log folder standing for the server's).
INSERT INTO "ApplicationMaster" ("Key", "Value") VALUES ('CompanyBranding', '{}'), ('LogsSettings', '{"DestinationPathForLogFiles":""}'),
  ('AuditSettings', '{}');
-- The master data's time zones and locales (api/v1/masterdata, OData GetTimeZone/GetLocale): UTC, and the locale of the
-- English texts the server ships (bin/Resources/en.json), with the formats of .NET's en-US culture.
INSERT INTO "TimeZone" ("TimeZoneId", "TimeZoneValue", "UtcTimeOffset") VALUES (1, '(UTC) Coordinated Universal Time', 0);
INSERT INTO "Locales" ("LocaleId", "LocaleValue", "LocaleCode", "ShortDate", "LongDate", "ShortTime", "LongTime", "Number_DecimalSymbol",
  "ListSeparator", "ThousandSeparator") VALUES (1, 'English (United States)', 'en-US', 'M/d/yyyy', 'dddd, MMMM d, yyyy', 'h:mm tt', 'h:mm:ss tt', '.', ',', ',');
-- ==== UG ====
-- The master values of a new teamspace's own defaults, which CreateTeamspace and CreateTenant copy to each teamspace they make:
-- what FinxSerializer writes for a new, empty object of the type each reader takes.
INSERT INTO "ApplicationMaster" ("Key", "Value") VALUES ('preference', '<?xml version="1.0" encoding="utf-16"?>
<PreferenceModel xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <QueryPreferenceId>0</QueryPreferenceId>
  <MoveToRunCompletedDocLibQuery>00000000-0000-0000-0000-000000000000</MoveToRunCompletedDocLibQuery>
  <AllowDesktopScheduling_Excel>false</AllowDesktopScheduling_Excel>
  <AllowDesktopScheduling_Xml>false</AllowDesktopScheduling_Xml>
  <AllowDesktopScheduling_Access>false</AllowDesktopScheduling_Access>
  <AllowDesktopScheduling_Text>false</AllowDesktopScheduling_Text>
  <AppPool>false</AppPool>
  <SystemAccount>false</SystemAccount>
  <Password>false</Password>
  <SQLAuthenticationType>false</SQLAuthenticationType>
  <FoundationPreferenceId>0</FoundationPreferenceId>
  <GenSavetoCENTRAL>false</GenSavetoCENTRAL>
  <GenEnableItemLevelPermissions>false</GenEnableItemLevelPermissions>
  <GenAllowSelfApprovalonTRANSACTIONScripts>false</GenAllowSelfApprovalonTRANSACTIONScripts>
  <GenAllowSelfApprovalonQUERYScripts>false</GenAllowSelfApprovalonQUERYScripts>
  <GenQueryScriptApproval>false</GenQueryScriptApproval>
  <GenTransactionWorkflowrequired>false</GenTransactionWorkflowrequired>
  <GenRunTransactionScriptswitherrors>false</GenRunTransactionScriptswitherrors>
  <GenRunTransactionScriptreasonrequired>false</GenRunTransactionScriptreasonrequired>
  <GenAllowRevisionofDataTemplates>false</GenAllowRevisionofDataTemplates>
  <GenControlVersionofDataTemplates>false</GenControlVersionofDataTemplates>
  <GenCentralizedDataDictionaryUsage>false</GenCentralizedDataDictionaryUsage>
  <GenEnableAdaptiveQueryThrottling>false</GenEnableAdaptiveQueryThrottling>
  <GenAllowUsertoManagestringPaddingofCriteria>false</GenAllowUsertoManagestringPaddingofCriteria>
  <GenPropertyPromotion>false</GenPropertyPromotion>
  <GenAutorunSuccessEmail>false</GenAutorunSuccessEmail>
  <GenAutorunFailureEmail>false</GenAutorunFailureEmail>
  <GenReferenceDataEmail>false</GenReferenceDataEmail>
  <GenAllowScheduleWithChangedSettings>false</GenAllowScheduleWithChangedSettings>
  <GenRestrictGuiFileOnServer>false</GenRestrictGuiFileOnServer>
  <GenSolutionPackageApproval>false</GenSolutionPackageApproval>
  <RemoveCentralWorkflows>false</RemoveCentralWorkflows>
  <RequireRejectionReasonForQueryScript>false</RequireRejectionReasonForQueryScript>
  <RequireRejectionReasonForTransactionScript>false</RequireRejectionReasonForTransactionScript>
  <RequireRejectionReasonForTransactionDataFile>false</RequireRejectionReasonForTransactionDataFile>
  <AllowDesktopScheduling>false</AllowDesktopScheduling>
  <TransactionPreferenceId>0</TransactionPreferenceId>
  <ReviewProcess>0</ReviewProcess>
  <MoveOnErrorWhilePosting>false</MoveOnErrorWhilePosting>
  <MoveOnErrorOccured>false</MoveOnErrorOccured>
  <MoveOnJobCancelled>false</MoveOnJobCancelled>
  <MoveOnServerError>false</MoveOnServerError>
  <MoveOnCompleted>false</MoveOnCompleted>
  <MoveToRunCompletedDocLib>00000000-0000-0000-0000-000000000000</MoveToRunCompletedDocLib>
  <ReviewerCreator>false</ReviewerCreator>
  <SystemAccountAutorun>false</SystemAccountAutorun>
  <Autorun>false</Autorun>
  <ManualRun>false</ManualRun>
  <RunDeveloperDefined>false</RunDeveloperDefined>
  <QueryOutputToSqlServer>false</QueryOutputToSqlServer>
</PreferenceModel>'),
  ('ClientFeatureDefaults', '<?xml version="1.0" encoding="utf-16"?>
<root xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" />'),
  ('systemusage', '<?xml version="1.0" encoding="utf-16"?>
<Root xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" />'),
  ('authorizationfields', '<?xml version="1.0" encoding="utf-16"?>
<Root xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" />'),
  ('devproflevel', '<?xml version="1.0" encoding="utf-16"?>
<Root xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" />');

-- Stand-in for the FinX database (FinxDB, SQL Server): not that database. FinxDB's stored procedures that the FinX code calls,
-- in SQLite form, one block a procedure from its line `-- PROCEDURE Name` (FinxSqliteCommand runs the block for the call):
-- `@name` is the caller's parameter of that name (null when the caller doesn't pass it); a SELECT whose columns are all
-- named `@name` writes the caller's output parameters; a table-valued parameter is the temp table named as the parameter.

-- PROCEDURE GetTeamspacesOfUser
-- The user's teamspaces (017 TeamSpaceRepository.GetUsersTeamspace, UG's MyTeamspaces and the 008 client's Get): the enabled
-- teamspaces of the user's tenant on which the user holds AccessTeamspace (16), as TeamSpaceRepository.GetByAccess reads it.
SELECT t."TeamSpaceId" AS "TeamspaceId", t."Name", t."Type"
FROM "UG_TeamSpace" t
JOIN "User" u ON u."UserId" = @UserId AND u."TenantId" = t."TenantId"
WHERE t."State" = 0
  AND EXISTS (SELECT 1 FROM "UserPermissionMaskDetails" p WHERE p."UserId" = u."UserId" AND p."SSID" = t."SSID" AND p."Mask" = 16);

-- ==== UG (issue 30) ====
-- The user and group jobs (027 over 017's repositories). Common terms: a teamspace ("app") and its groups share the
-- teamspace's SSID; the tenant's SSID is also its administration teamspace's (Type 0), whose groups (SystemAdministrator,
-- EnterpriseLicenseAdmin, Visitor/Auditor, ReportsAdmin) are the tenant's; a user holds a permission on an SSID when
-- UserPermissionMaskDetails has the permission's PermissionMask mask for them there. State 0 is active/enabled, 2 deleted.

-- PROCEDURE GetAllTeamspacesAndGroups
-- The enabled teamspaces of the tenant with their visible groups, one row per group (TeamspaceAndgroupModel):
-- TeamSpaceRepository.GetTeamspaceAndGroup, GET api/v1/ug/Teamspaces/TeamspacesAndGroups.
SELECT g."Name" AS "GroupName", t."Name" AS "TeamspaceName", g."GroupId", t."TeamSpaceId"
FROM "UG_TeamSpace" t JOIN "Group" g ON g."SSID" = t."SSID" AND g."TenantId" = t."TenantId"
WHERE t."TenantId" = @TenantID AND t."State" = 0 AND g."State" = 0 AND g."IsHidden" = 0
ORDER BY t."Name", g."Name";

-- PROCEDURE GetGroupsOfAUserOnBasisOfApps
-- The groups the user belongs to, with the teamspace each belongs to (TeamspaceAndgroupModel):
-- UserRepository.GetGroupsOfAUserOnBasisOfApps, GET api/v1/ug/users/{UserId}/Teamspace/Groups.
SELECT g."Name" AS "GroupName", t."Name" AS "TeamspaceName", g."GroupId", t."TeamSpaceId"
FROM "UserGroup" ug JOIN "Group" g ON g."GroupId" = ug."GroupId"
JOIN "UG_TeamSpace" t ON t."SSID" = g."SSID" AND t."TenantId" = g."TenantId"
WHERE ug."UserId" = @UserId AND t."TenantId" = @TenantID AND t."State" = 0 AND g."State" = 0 AND g."IsHidden" = 0
ORDER BY t."Name", g."Name";

-- PROCEDURE GetUsersForPermission
-- The active users of the tenant who hold the named permission (UsersForPermission): on the given teamspace, or, when
-- no teamspace of the tenant has that id (callers pass the empty Guid), on the tenant or any of its teamspaces.
-- UserRepository.GetUsersForPermission: GET api/v1/ug/users/{permissionName}/permissions, .../Teamspace/{id}/UserOnTeamspace,
-- the licence service's admin checks (ManageLicense, ManageTenant).
SELECT DISTINCT u."UserId", u."FirstName", u."LastName", u."DisplayName", u."Email", u."Department", u."Designation", u."ManagerId",
  u."TenantId", u."CreatedDate", u."ModifiedBy", u."UserName", u."ModifiedDate", u."State", u."CreatedBy", u."Prefix", u."Suffix", u."SecondaryEmail"
FROM "User" u
JOIN "UserPermissionMaskDetails" p ON p."UserId" = u."UserId"
JOIN "PermissionMask" m ON m."Mask" = p."Mask" AND m."Permissions" = @InputPermission
WHERE u."TenantId" = @TenantID AND u."State" = 0
  AND p."SSID" IN (
    SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamspaceId AND "TenantId" = @TenantID
    UNION SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantID
      AND NOT EXISTS (SELECT 1 FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamspaceId AND "TenantId" = @TenantID)
    UNION SELECT "SSID" FROM "UG_TeamSpace" WHERE "TenantId" = @TenantID AND "State" = 0
      AND NOT EXISTS (SELECT 1 FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamspaceId AND "TenantId" = @TenantID))
ORDER BY u."UserName";

-- PROCEDURE GetAllUserForRole
-- The active users whose groups hold the role (by name or code name) on the teamspace or on the tenant, with the SSID it
-- is held on (UsersForRole): RolesRepository.GetUsersForRoles and UserRepository.GetUsersForRole,
-- GET api/v1/ug/roles/getusersbyrolename/{name} and the workflow's role performers.
SELECT DISTINCT u."UserId", u."FirstName", u."LastName", u."DisplayName", u."UserName", u."Email", m."SSID"
FROM "RoleMask" r JOIN "GroupRoleMap" m ON m."RoleID" = r."RoleID"
JOIN "Group" g ON g."GroupId" = m."GroupID" AND g."State" = 0
JOIN "UserGroup" ug ON ug."GroupId" = g."GroupId"
JOIN "User" u ON u."UserId" = ug."UserId" AND u."TenantId" = @TenantID AND u."State" = 0
WHERE (r."RoleName" = @RoleName OR r."RoleCodeName" = @RoleName)
  AND m."SSID" IN (SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamspaceID AND "TenantId" = @TenantID
                   UNION SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantID)
ORDER BY u."UserName";

-- PROCEDURE GetAllUserForRoleDesc
-- As GetAllUserForRole, the role found by its description, with the users' details (UsersForRoleDef):
-- UserRepository.GetUsersForRoleDesc, GET api/v1/ug/roles/{roleDesc}/users.
SELECT DISTINCT u."UserId", u."FirstName", u."LastName", u."DisplayName", u."UserName", u."Email", u."Department", u."Designation",
  u."Prefix", u."Suffix", u."SecondaryEmail", u."State", u."ManagerId", u."TenantId"
FROM "RoleMask" r JOIN "GroupRoleMap" m ON m."RoleID" = r."RoleID"
JOIN "Group" g ON g."GroupId" = m."GroupID" AND g."State" = 0
JOIN "UserGroup" ug ON ug."GroupId" = g."GroupId"
JOIN "User" u ON u."UserId" = ug."UserId" AND u."TenantId" = @TenantID AND u."State" = 0
WHERE r."Description" = @RoleDesc
  AND m."SSID" IN (SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamspaceID AND "TenantId" = @TenantID
                   UNION SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantID)
ORDER BY u."UserName";

-- PROCEDURE GetUserLicensesAppsSummary
-- For each user of the ';'-separated id list: the licences assigned to them and the enabled teamspaces their groups
-- reach (LicensesAppsSummary): UserRepository.GetUserLicensesAppsSummaries, POST api/v1/ug/users/summary.
SELECT u."UserId",
  (SELECT COUNT(*) FROM "License" l WHERE l."UserId" = u."UserId" AND l."IsAssigned" = 1) AS "LicensesCount",
  (SELECT COUNT(DISTINCT t."TeamSpaceId") FROM "UserGroup" ug JOIN "Group" g ON g."GroupId" = ug."GroupId" AND g."State" = 0
     JOIN "UG_TeamSpace" t ON t."SSID" = g."SSID" AND t."State" = 0 WHERE ug."UserId" = u."UserId") AS "AppsCount"
FROM "User" u WHERE instr(';' || @UserIds || ';', ';' || u."UserId" || ';') > 0;

-- PROCEDURE GetUserinGroupByNameAndTeamspace
-- The active members of the active group of that name in the teamspace, or of the tenant's group of that name
-- (UsersForPermission): GroupRepository.GetUserinGroupByNameAndTeamspace, GET api/v1/ug/groups/systemrunner/users
-- (the SystemPostDesigner group) and the workflow's group performers.
SELECT DISTINCT u."UserId", u."FirstName", u."LastName", u."DisplayName", u."Email", u."Department", u."Designation", u."ManagerId",
  u."TenantId", u."CreatedDate", u."ModifiedBy", u."UserName", u."ModifiedDate", u."State", u."CreatedBy", u."Prefix", u."Suffix", u."SecondaryEmail"
FROM "Group" g JOIN "UserGroup" ug ON ug."GroupId" = g."GroupId"
JOIN "User" u ON u."UserId" = ug."UserId" AND u."State" = 0
WHERE g."Name" = @GroupName AND g."TenantId" = @TenantId AND g."State" = 0
  AND (g."Scope" = 0 OR g."SSID" IN (SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @teamspaceId AND "TenantId" = @TenantId))
ORDER BY u."UserName";

-- PROCEDURE GetUserPermission
-- Output @Outputbit: whether the user (by id, else by name in the tenant) holds the named permission on the teamspace, or
-- on the tenant when no teamspace of the tenant has that id (callers pass the empty Guid; scope -1: any of its rows): AuthorizationRepository.CheckPermission,
-- POST api/v1/ug/users/teamspace/default (TeamspaceCreation), GET api/v1/ug/isBulkReassignmentAccessible.
SELECT EXISTS (
  SELECT 1 FROM "PermissionMask" m JOIN "UserPermissionMaskDetails" p ON p."Mask" = m."Mask"
  WHERE m."Permissions" = @InputPermission AND (@ScopeInput = -1 OR m."Scope" IS NULL OR m."Scope" = @ScopeInput)
    AND p."UserId" = COALESCE(@UserID, (SELECT "UserId" FROM "User" WHERE "UserName" = @UserName AND "TenantId" = @TenantID))
    AND p."SSID" IN (SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamSpaceID AND "TenantId" = @TenantID
      UNION SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantID
        AND NOT EXISTS (SELECT 1 FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamSpaceID AND "TenantId" = @TenantID))) AS "@Outputbit";

-- PROCEDURE CreateDefaultMasterMailTemplates
-- The new tenant's master mail templates from the table-valued @MasterEmailTemplateConfig (dbo.EmailTemplateConfiguration,
-- filled by TenantService from the files that SystemConfiguration SupportedMailLanguage names), the deleted ones left
-- out; teamspace creation copies those of its application type into the teamspace (AppTemplate).
-- TenantRepository.CreateTenantAsync, POST api/v1/ug/Tenant/, before CreateTenant in the same transaction.
INSERT INTO "MasterMailTemplateConfiguration" ("TemplateId", "Name", "CodeName", "Value", "LanguageId", "State", "Subject", "Description", "TenantId", "AppType", "CanDelete")
SELECT "TemplateId", "Name", "CodeName", "Value", "LanguageID", CASE WHEN "IsActive" THEN 0 ELSE 1 END, "Subject", "Description", "TenantId", "AppType", "CanDelete"
FROM temp."MasterEmailTemplateConfig" WHERE NOT "IsDeleted";

-- PROCEDURE CreateTeamspace
-- A new enabled teamspace (Type 2, a team app) of the tenant, made by @UserId: its SSID; its five libraries (transaction 1,
-- query 2, Excel 11, reference data 12, forms 10; each with an SSID and the ChildSSID of its items); its groups (the system
-- groups CentralApplicationAdmin, SystemPostDesigner and QueryDDA, which GetAppAdminsForAppByAppId and the performers look
-- up, and the five named ones); the members of the three ';'-separated user lists (admins, system post designers, query
-- DDA users) in the three system groups; the groups' roles (the system groups' roles of those names, TeamSpaceUser for the
-- named groups on the teamspace; on the libraries Owner for the admins and each named group's library role); its twelve
-- policies (query policies type 2, the others 1; non-production on server type 0); the tenant's master mail templates of
-- application type @UserApp. TeamSpaceRepository.CreateTeamspace, POST api/v1/ug/Teamspaces (the service reads the
-- teamspace back by its trimmed name). @WorkflowPkgPath and @ProficiencyLevel name nothing that FinxDB holds here.
INSERT INTO "UG_TeamSpace" ("TeamSpaceId", "Name", "Description", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "State", "TenantId", "SSID", "Type", "LanguageId")
VALUES (newid(), trim(@Teamspacename), COALESCE(@Teamspacedesc, ''), @UserId, datetime('now'), @UserId, datetime('now'), 0, @TenantId, newid(), 2, @LanguageId);
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
l("Name", "Description", "Type") AS (VALUES (@TransactionLibName, @TransactionLibDesc, 1), (@QueryLibName, @QueryLibDesc, 2),
  (@ExcelLibName, @ExcelLibDesc, 11), (@ReferenceDataLibName, @ReferenceDataLibDesc, 12), (@FormsLibName, @FormsLibDesc, 10))
INSERT INTO "FrLibrary" ("id", "TeamspaceId", "TenantId", "Name", "Description", "Type", "State", "Versioning", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SSID", "ChildSSID")
SELECT newid(), t."TeamSpaceId", t."TenantId", l."Name", l."Description", l."Type", 0, 0, @UserId, datetime('now'), @UserId, datetime('now'), newid(), newid() FROM t, l;
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
g("Name", "Description", "IsSystemGroup") AS (VALUES ('CentralApplicationAdmin', 'CentralApplicationAdmin', 1), ('SystemPostDesigner', 'SystemPostDesigner', 1),
  ('QueryDDA', 'QueryDDA', 1), (@DeveloperGrpName, @DeveloperGrpDesc, 0), (@ReviewerGrpName, @ReviewerGrpDesc, 0), (@RunnerGrpName, @RunnerGrpDesc, 0),
  (@DataReviewerGrpName, @DataReviewerGrpDesc, 0), (@SolutionAuthorGrpName, @SolutionAuthorGrpDesc, 0))
INSERT INTO "Group" ("GroupId", "Name", "Description", "TenantId", "State", "SSID", "Scope", "IsSystemGroup", "IsHidden", "CreatedDate", "CreatedBy", "ModifiedDate", "ModifiedBy")
SELECT newid(), g."Name", g."Description", t."TenantId", 0, t."SSID", 1, g."IsSystemGroup", 0, datetime('now'), @UserId, datetime('now'), @UserId FROM t, g;
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
m("GroupName", "Users") AS (VALUES ('CentralApplicationAdmin', @AdminUser), ('SystemPostDesigner', @SystemPostDesignerUser), ('QueryDDA', @QueryDDAUser))
INSERT INTO "UserGroup" ("UserId", "GroupId")
SELECT DISTINCT u."UserId", g."GroupId" FROM t, m
JOIN "User" u ON u."TenantId" = t."TenantId" AND instr(';' || m."Users" || ';', ';' || u."UserId" || ';') > 0
JOIN "Group" g ON g."SSID" = t."SSID" AND g."Name" = m."GroupName" AND g."IsSystemGroup" = 1;
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
m("GroupName", "RoleCode", "OnLibraries") AS (VALUES ('CentralApplicationAdmin', 'CentralApplicationAdmin', 0), ('SystemPostDesigner', 'SystemPostDesigner', 0),
  ('QueryDDA', 'QueryDDA', 0), (@DeveloperGrpName, 'TeamSpaceUser', 0), (@ReviewerGrpName, 'TeamSpaceUser', 0), (@RunnerGrpName, 'TeamSpaceUser', 0),
  (@DataReviewerGrpName, 'TeamSpaceUser', 0), (@SolutionAuthorGrpName, 'TeamSpaceUser', 0), ('CentralApplicationAdmin', 'Owner', 1),
  (@DeveloperGrpName, 'Designer', 1), (@ReviewerGrpName, 'DesignReviewer', 1), (@RunnerGrpName, 'Viewer', 1), (@DataReviewerGrpName, 'Reviewer', 1),
  (@SolutionAuthorGrpName, 'Creator', 1)),
s("SSID", "OnLibraries") AS (SELECT "SSID", 0 FROM t UNION SELECT l."SSID", 1 FROM "FrLibrary" l JOIN t ON l."TeamspaceId" = t."TeamSpaceId"
  UNION SELECT l."ChildSSID", 1 FROM "FrLibrary" l JOIN t ON l."TeamspaceId" = t."TeamSpaceId")
INSERT INTO "GroupRoleMap" ("GroupID", "RoleID", "SSID")
SELECT DISTINCT g."GroupId", r."RoleID", s."SSID" FROM t, m JOIN "Group" g ON g."SSID" = t."SSID" AND g."Name" = m."GroupName"
JOIN "RoleMask" r ON r."RoleCodeName" = m."RoleCode" JOIN s ON s."OnLibraries" = m."OnLibraries";
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
p("Name", "Description", "PolicyType", "ServerType") AS (VALUES
  (@NoWeekdayMasterDataChangesPolicyName, @NoWeekdayMasterDataChangesPolicyDesc, 1, 1), (@MediumUsageinLateNightHoursPolicyName, @MediumUsageinLateNightHoursPolicyDesc, 1, 1),
  (@LowUsagePolicyName, @LowUsagePolicyDesc, 1, 1), (@LimitMaximumUpdatesPolicyName, @LimitMaximumUpdatesPolicyDesc, 1, 1), (@HighUsagePolicyName, @HighUsagePolicyDesc, 1, 1),
  (@AllowuseofTalberenonlyforJournalEntryPolicyName, @AllowuseofTalberenonlyforJournalEntryPolicyDesc, 1, 1),
  (@NoMonthendFinancialPostingsPolicyName, @NoMonthendFinancialPostingsPolicyDesc, 1, 1), (@MediumUsageinEarlyMorningHoursPolicyName, @MediumUsageinEarlyMorningHoursPolicyDesc, 1, 1),
  (@DisallowuseofTalberenforSPROPolicyName, @DisallowuseofTalberenforSPROPolicyDesc, 1, 1), (@ProductionTransactionPolicyName, @ProductionTransactionPolicyDesc, 1, 1),
  (@NonProductionTransactionPolicyName, @NonProductionTransactionPolicyDesc, 1, 0), (@ProductionQueryPolicyName, @ProductionQueryPolicyDesc, 2, 1),
  (@NonProductionQueryPolicyName, @NonProductionQueryPolicyDesc, 2, 0))
INSERT INTO "UG_Policy" ("PolicyId", "Name", "Description", "TenantId", "TeamspaceId", "PolicyRule", "PolicyType", "ServerType", "TimeZoneId", "CreatedDate", "CreatedBy", "ModifiedDate", "ModifiedBy")
SELECT newid(), p."Name", p."Description", t."TenantId", t."TeamSpaceId", '{}', p."PolicyType", p."ServerType", 0, datetime('now'), @UserId, datetime('now'), @UserId FROM t, p;
INSERT INTO "AppTemplate" ("TemplateId", "Name", "CodeName", "Value", "LanguageId", "State", "Subject", "Description", "TenantId", "TeamspaceId", "IsSystemCreatedTemplate", "CreatedBy", "ModifiedBy", "CreatedDate", "ModifiedDate")
SELECT newid(), m."Name", m."CodeName", m."Value", m."LanguageId", m."State", m."Subject", m."Description", t."TenantId", t."TeamSpaceId", 1, @UserId, @UserId, datetime('now'), datetime('now')
FROM "MasterMailTemplateConfiguration" m JOIN "UG_TeamSpace" t ON t."TenantId" = m."TenantId" AND t."Name" = trim(@Teamspacename) AND t."State" = 0
WHERE m."TenantId" = @TenantId AND m."AppType" = @UserApp;

-- PROCEDURE CreateTenant
-- The first tenant (@TenantId, named after the administrator's Windows domain, else after the administrator) with a new
-- SSID, made at @serverDateTime: its administrator and the application-pool user (a system account), with profiles; its
-- four departments and four titles; the administration teamspace (Type 0, on the tenant's SSID, named @TenantAdminAppName)
-- with the tenant's groups SystemAdministrator (the administrator and the pool user: role TenantAdmin), EnterpriseLicenseAdmin
-- (the administrator: EnterpriseLicenseAdmin), Visitor/Auditor (VisitorAuditor) and ReportsAdmin (TenantUser); the
-- reference-data application (a Type 2 teamspace) with its reference-data library, its system groups (the administrator in
-- CentralApplicationAdmin) and its five named groups, with their roles as CreateTeamspace gives them; the identity provider's
-- settings (IdentityConfiguration #Destination, #TenantId, #Issuer; the certificate as SigningKeys SamlCertKey); the links
-- (ApplicationDefaults ManageLinks and AdminManageLinks of the Foundation, tenant scope); the master mail templates of
-- application type 0 in the administration teamspace and of type 1 in the application. TenantRepository.CreateTenantAsync,
-- POST api/v1/ug/Tenant/ (after CreateDefaultMasterMailTemplates). @TenantCreatedBy is the Windows identity of the call.
INSERT INTO "User" ("UserId", "FirstName", "LastName", "DisplayName", "UserName", "Email", "State", "TenantId", "IsSystemAccount", "DeveloperProficiency", "CreatedDate", "ModifiedDate")
VALUES (newid(), @SystemAdminFirstName, @SystemAdminLastName, COALESCE(@SystemAdminDisplayName, @SystemAdminUserName), @SystemAdminUserName, COALESCE(@SystemAdminEmail, ''), 0, @TenantId, 0, 0, @serverDateTime, @serverDateTime);
INSERT INTO "User" ("UserId", "DisplayName", "UserName", "Email", "State", "TenantId", "IsSystemAccount", "DeveloperProficiency", "CreatedDate", "ModifiedDate")
SELECT newid(), @AppPoolUserUserName, @AppPoolUserUserName, '', 0, @TenantId, 1, 0, @serverDateTime, @serverDateTime
WHERE COALESCE(@AppPoolUserUserName, '') <> '' AND @AppPoolUserUserName <> @SystemAdminUserName;
INSERT INTO "UG_Tenant" ("TenantId", "Name", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SiteCollectionGUID", "LanguageId", "SSID")
SELECT @TenantId, CASE WHEN instr(@SystemAdminUserName, '\') > 1 THEN substr(@SystemAdminUserName, 1, instr(@SystemAdminUserName, '\') - 1) ELSE @SystemAdminUserName END,
  "UserId", @serverDateTime, "UserId", @serverDateTime, '00000000-0000-0000-0000-000000000000', @LanguageId, newid()
FROM "User" WHERE "TenantId" = @TenantId AND "UserName" = @SystemAdminUserName;
INSERT INTO "UG_TeamSpace" ("TeamSpaceId", "Name", "Description", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "State", "TenantId", "SSID", "Type", "LanguageId")
SELECT newid(), a."Name", COALESCE(a."Description", ''), t."CreatedBy", @serverDateTime, t."CreatedBy", @serverDateTime, 0, t."TenantId", a."SSID", a."Type", @LanguageId
FROM "UG_Tenant" t, (SELECT @TenantAdminAppName AS "Name", @TenantAdminAppDiscription AS "Description", 0 AS "Type", (SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantId) AS "SSID"
  UNION ALL SELECT @ReferenceDataAppName, @ReferenceDataAppDescription, 2, newid()) a
WHERE t."TenantId" = @TenantId;
INSERT INTO "UserProfile" ("UserProfileId", "UserId", "DefaultTeamspaceId", "LanguageId", "ModifiedDate", "TenantId")
SELECT newid(), u."UserId", t."TeamSpaceId", @LanguageId, @serverDateTime, @TenantId FROM "User" u JOIN "UG_TeamSpace" t ON t."TenantId" = u."TenantId" AND t."Type" = 0
WHERE u."TenantId" = @TenantId;
INSERT INTO "Department" ("DepartmentId", "Name", "TenantId")
SELECT newid(), "column1", @TenantId FROM (VALUES (@Dept_HumanResource), (@Dept_Administration), (@Dept_FinanceAndLegal), (@Dept_BusinessAnalyst)) WHERE "column1" <> '';
INSERT INTO "Title" ("TitleId", "Name", "TenantId")
SELECT newid(), "column1", @TenantId FROM (VALUES (@Title_MarketingManager), (@Title_Projectmanager), (@Title_WebDeveloper), (@Title_Assistant)) WHERE "column1" <> '';
INSERT INTO "FrLibrary" ("id", "TeamspaceId", "TenantId", "Name", "Description", "Type", "State", "Versioning", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SSID", "ChildSSID")
SELECT newid(), "TeamSpaceId", "TenantId", @ReferenceDataLibName, @ReferenceDataLibDesc, 12, 0, 0, "CreatedBy", @serverDateTime, "CreatedBy", @serverDateTime, newid(), newid()
FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Type" = 2;
WITH g("Name", "Description", "IsSystemGroup", "Type", "Scope") AS (VALUES ('SystemAdministrator', 'SystemAdministrator', 1, 0, 0),
  ('EnterpriseLicenseAdmin', 'EnterpriseLicenseAdmin', 1, 0, 0), ('Visitor/Auditor', 'Visitor/Auditor', 1, 0, 0), ('ReportsAdmin', 'ReportsAdmin', 1, 0, 0),
  ('CentralApplicationAdmin', 'CentralApplicationAdmin', 1, 2, 1), ('SystemPostDesigner', 'SystemPostDesigner', 1, 2, 1), ('QueryDDA', 'QueryDDA', 1, 2, 1),
  (@DeveloperGrpName, @DeveloperGrpDesc, 0, 2, 1), (@ReviewerGrpName, @ReviewerGrpDesc, 0, 2, 1), (@RunnerGrpName, @RunnerGrpDesc, 0, 2, 1),
  (@DataReviewerGrpName, @DataReviewerGrpDesc, 0, 2, 1), (@SolutionAuthorGrpName, @SolutionAuthorGrpDesc, 0, 2, 1))
INSERT INTO "Group" ("GroupId", "Name", "Description", "TenantId", "State", "SSID", "Scope", "IsSystemGroup", "IsHidden", "CreatedDate", "CreatedBy", "ModifiedDate", "ModifiedBy")
SELECT newid(), g."Name", g."Description", t."TenantId", 0, t."SSID", g."Scope", g."IsSystemGroup", 0, @serverDateTime, t."CreatedBy", @serverDateTime, t."CreatedBy"
FROM g JOIN "UG_TeamSpace" t ON t."TenantId" = @TenantId AND t."Type" = g."Type";
INSERT INTO "UserGroup" ("UserId", "GroupId")
SELECT u."UserId", g."GroupId" FROM "User" u JOIN "Group" g ON g."TenantId" = u."TenantId"
WHERE u."TenantId" = @TenantId AND (g."Name" = 'SystemAdministrator' OR u."IsSystemAccount" = 0 AND g."Name" IN ('EnterpriseLicenseAdmin', 'CentralApplicationAdmin'));
WITH m("GroupName", "RoleCode", "Target") AS (VALUES ('SystemAdministrator', 'TenantAdmin', 0), ('EnterpriseLicenseAdmin', 'EnterpriseLicenseAdmin', 0),
  ('Visitor/Auditor', 'VisitorAuditor', 0), ('ReportsAdmin', 'TenantUser', 0), ('CentralApplicationAdmin', 'CentralApplicationAdmin', 0),
  ('SystemPostDesigner', 'SystemPostDesigner', 0), ('QueryDDA', 'QueryDDA', 0), (@DeveloperGrpName, 'TeamSpaceUser', 0), (@ReviewerGrpName, 'TeamSpaceUser', 0),
  (@RunnerGrpName, 'TeamSpaceUser', 0), (@DataReviewerGrpName, 'TeamSpaceUser', 0), (@SolutionAuthorGrpName, 'TeamSpaceUser', 0),
  ('CentralApplicationAdmin', 'Owner', 1), ('SystemAdministrator', 'Owner', 1), ('Visitor/Auditor', 'VisitorAuditor', 1), (@DeveloperGrpName, 'Designer', 1),
  (@ReviewerGrpName, 'DesignReviewer', 1), (@RunnerGrpName, 'Viewer', 1), (@DataReviewerGrpName, 'Reviewer', 1), (@SolutionAuthorGrpName, 'Creator', 1)),
s("SSID", "Target") AS (SELECT "SSID", 0 FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId
  UNION SELECT "SSID", 1 FROM "FrLibrary" WHERE "TenantId" = @TenantId UNION SELECT "ChildSSID", 1 FROM "FrLibrary" WHERE "TenantId" = @TenantId)
INSERT INTO "GroupRoleMap" ("GroupID", "RoleID", "SSID")
SELECT DISTINCT g."GroupId", r."RoleID", s."SSID" FROM m JOIN "Group" g ON g."TenantId" = @TenantId AND g."Name" = m."GroupName"
JOIN "RoleMask" r ON r."RoleCodeName" = m."RoleCode" JOIN s ON s."Target" = m."Target"
  AND (m."Target" = 1 OR s."SSID" = g."SSID");
INSERT INTO "IdentityConfiguration" ("TenantId", "Key", "Value")
SELECT @TenantId, "column1", "column2" FROM (VALUES ('#Destination', @IdpUrl), ('#TenantId', @IdpTenantId), ('#Issuer', @IdpIssuerId)) WHERE "column2" <> '';
INSERT INTO "SigningKeys" ("TenantId", "KeyName", "KeyValue") SELECT @TenantId, 'SamlCertKey', @Cert WHERE @Cert IS NOT NULL;
WITH l("Code", "Name", "IsEditable") AS (VALUES ('Help', @HelpLinkName, 1), ('Support', @SupportLinkName, 1), ('Privacy', @PrivacyLinkName, 1),
  ('EULA', @EULALinkName, 1), ('Community', @CommunityLinkName, 1), ('LicenseMode', @LicenseModeLinkName, 0),
  ('FoundationVersion', @FoundationVersionLinkName, 0), ('WorkerVersion', @WorkerVersionLinkName, 0), ('CopyRight', 'Copyright', 0))
INSERT INTO "ApplicationDefaults" ("ApplicationDefaultsId", "TenantId", "ResourceType", "Scope", "KeyCategory", "Key", "KeyValue", "CreatedDate", "ModifiedDate")
SELECT newid(), @TenantId, 33, 0, 0, k."column1", '[' || (SELECT group_concat('{"LinkCodeName":"' || "Code" || '","LinkName":"'
  || replace(replace(COALESCE("Name", "Code"), '\', '\\'), '"', '\"') || '","Value":"","IsVisible":true,"IsEditable":'
  || CASE "IsEditable" WHEN 1 THEN 'true' ELSE 'false' END || '}', ',') FROM l) || ']', @serverDateTime, @serverDateTime
FROM (VALUES ('ManageLinks'), ('AdminManageLinks')) k;
INSERT INTO "AppTemplate" ("TemplateId", "Name", "CodeName", "Value", "LanguageId", "State", "Subject", "Description", "TenantId", "TeamspaceId", "IsSystemCreatedTemplate", "CreatedBy", "ModifiedBy", "CreatedDate", "ModifiedDate")
SELECT newid(), m."Name", m."CodeName", m."Value", m."LanguageId", m."State", m."Subject", m."Description", t."TenantId", t."TeamSpaceId", 1, t."CreatedBy", t."CreatedBy", @serverDateTime, @serverDateTime
FROM "MasterMailTemplateConfiguration" m JOIN "UG_TeamSpace" t ON t."TenantId" = m."TenantId" AND t."Type" = CASE m."AppType" WHEN 0 THEN 0 ELSE 2 END
WHERE m."TenantId" = @TenantId AND m."AppType" IN (0, 1);

-- Stand-in for the FinX database (FinxDB, SQL Server): not that database. The views of the FinX model (FinxDbContext's
-- "User Queries", "Real views", "Process and Assignment Views" and the classes commented as view mappings) in SQLite
-- form, made by the SQLite replacement (FinxSqliteDatabase) in place of tables, each computed from the tables as its
-- name, columns and readers say. Each view has exactly the columns EF maps for its set. A permission is a bit of 014's
-- EnumAuthorization; a user holds the bits of the roles (RoleMask) that a group of his (UserGroup) has on an SSID
-- (GroupRoleMap). The views that carry a UserId spread their rows over the users who hold the permission they name.
-- Not here: GroupRoleView, UserSapCredentialsTeamspace (nothing reads them), LicenseDetails (licence), DataModelValidation
-- (rule rows, not a view): they stay tables.

-- User Queries: the single permission bits each user holds on each SSID, one row per bit (PermissionMask holds one row a bit).
CREATE VIEW IF NOT EXISTS "UserPermissionMaskDetails" AS
SELECT DISTINCT ug."UserId" AS "UserId", m."SSID" AS "SSID", p."Mask" AS "Mask"
FROM "UserGroup" ug JOIN "GroupRoleMap" m ON m."GroupID" = ug."GroupId" JOIN "RoleMask" r ON r."RoleID" = m."RoleID"
JOIN "PermissionMask" p ON (r."Mask" & p."Mask") = p."Mask";

-- The role masks (whole) each user holds on each SSID (UserService checks bits of them).
CREATE VIEW IF NOT EXISTS "GetUserRoleMaskDetails" AS
SELECT DISTINCT ug."UserId" AS "UserId", m."SSID" AS "SSID", r."Mask" AS "Mask"
FROM "UserGroup" ug JOIN "GroupRoleMap" m ON m."GroupID" = ug."GroupId" JOIN "RoleMask" r ON r."RoleID" = m."RoleID";

-- The roles each user holds in each app (teamspace), read by OData GetMyRole.
CREATE VIEW IF NOT EXISTS "UserRoleDetails" AS
SELECT DISTINCT t."Name" AS "AppName", r."RoleName" AS "RoleName", r."RoleCodeName" AS "RoleCodeName", r."Description" AS "Description",
  t."TenantId" AS "TenantId", ug."UserId" AS "UserId"
FROM "UserGroup" ug JOIN "GroupRoleMap" m ON m."GroupID" = ug."GroupId" JOIN "RoleMask" r ON r."RoleID" = m."RoleID"
JOIN "UG_TeamSpace" t ON t."SSID" = m."SSID";

-- GetUserByRoleOnResource: the users with the role they hold on each resource (SSID).
CREATE VIEW IF NOT EXISTS "UserPermissionMask" AS
SELECT DISTINCT u."UserId" AS "UserId", u."FirstName" AS "FirstName", u."LastName" AS "LastName", u."UserName" AS "UserName", u."Email" AS "Email",
  m."SSID" AS "SSID", r."RoleCodeName" AS "RoleCodeName", r."Mask" AS "Mask", u."TenantId" AS "TenantId"
FROM "User" u JOIN "UserGroup" ug ON ug."UserId" = u."UserId" JOIN "GroupRoleMap" m ON m."GroupID" = ug."GroupId" JOIN "RoleMask" r ON r."RoleID" = m."RoleID";

-- The groups holding a role on a library (its SSID) or its solutions (its ChildSSID), by role code name.
CREATE VIEW IF NOT EXISTS "LibraySolutionPermissionEntities" AS
SELECT r."RoleCodeName" AS "RoleCodeName", g."Name" AS "Name", g."GroupId" AS "GroupId", m."SSID" AS "SSID"
FROM "GroupRoleMap" m JOIN "Group" g ON g."GroupId" = m."GroupID" JOIN "RoleMask" r ON r."RoleID" = m."RoleID";

-- Real views: the active libraries with the count of their solutions (the latest version of each solution file).
CREATE VIEW IF NOT EXISTS "LibrariesWithSolutionCount" AS
SELECT l."id" AS "Id", l."Name" AS "Name", l."Type" AS "Type",
  (SELECT COUNT(*) FROM "FR_FileInfo_ComposerPkg" s WHERE s."LibraryId" = l."id" AND s."IsLatest" = 1) AS "SolutionsCount",
  l."TeamspaceId" AS "TeamspaceId", l."TenantId" AS "TenantId"
FROM "FrLibrary" l WHERE COALESCE(l."State", 0) = 0;

-- The processes of each solution of a library, one row per user who may view the library's solutions (View, 4096).
CREATE VIEW IF NOT EXISTS "AppSolutionsLibraryProcesseswithPermission" AS
SELECT DISTINCT d."SolutionId" AS "SolutionId", COALESCE(s."FileName", d."Name") AS "SolutionName", l."id" AS "LibraryId", l."Name" AS "LibraryName",
  p."TeamspaceId" AS "TeamspaceId", p."TenantId" AS "TenantId", p."ID" AS "ProcessID", u."UserId" AS "UserId", p."ProcessDataItemType" AS "ProcessDataItemType",
  EXISTS (SELECT 1 FROM "Favorites" f WHERE f."ObjectId" = d."SolutionId" AND f."UserId" = u."UserId") AS "isFavorite"
FROM "WF_Process" p JOIN "WF_ProcDef" d ON d."ID" = p."DefId" JOIN "FrLibrary" l ON l."id" = d."LibraryId"
LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1
JOIN "UserPermissionMaskDetails" u ON u."SSID" IN (l."SSID", l."ChildSSID") AND u."Mask" = 4096;

-- The open tasks (assignments) of each solution of a library, with the user they are assigned to.
CREATE VIEW IF NOT EXISTS "AppSolutionsLibraryTask" AS
SELECT a."ID" AS "AssignId", COALESCE(s."FileName", d."Name") AS "SolutionName", COALESCE(d."LibraryId", p."LibraryId") AS "LibraryId", d."SolutionId" AS "SolutionId",
  l."Name" AS "LibraryName", p."TeamspaceId" AS "TeamspaceId", p."TenantId" AS "TenantId", a."ActorUserId" AS "ActorUserId",
  EXISTS (SELECT 1 FROM "Favorites" f WHERE f."ObjectId" = d."SolutionId" AND f."UserId" = a."ActorUserId") AS "isFavorite"
FROM "WF_Assignment" a JOIN "WF_Process" p ON p."ID" = a."ProcessId" JOIN "WF_ProcDef" d ON d."ID" = p."DefId"
LEFT JOIN "FrLibrary" l ON l."id" = d."LibraryId" LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1
WHERE a."CompletedDate" IS NULL;

-- ProcDefWithPermissionView: the form solutions' process definitions, one row per user who may create items with them
-- (Create, 1024, on the library or its solutions). ScriptSolutionId is the solution, SolutionId its file (ComposerPkg).
CREATE VIEW IF NOT EXISTS "FormSolutionsWithCreatePermission" AS
SELECT DISTINCT d."ID" AS "ID", s."FileName" AS "FileName", u."UserId" AS "UserId", d."SolutionId" AS "ScriptSolutionId",
  CASE WHEN f."UserId" IS NULL THEN 'false' ELSE 'true' END AS "Favorite", d."CreationDate" AS "CreationDate", d."DefaultViewName" AS "DefaultViewName",
  d."Description" AS "Description", d."HasZenteVexPreProcessView" AS "HasZenteVexPreProcessView", d."Name" AS "Name",
  COALESCE(s."ComposerPkgID", '00000000-0000-0000-0000-000000000000') AS "SolutionId", d."LibraryId" AS "LibraryId", d."TenantId" AS "TenantId", d."Context" AS "Context",
  d."IsExcelWorkflow" AS "IsExcelWorkflow", d."SystemWorkflow" AS "SystemWorkflow", d."Status" AS "Status", f."UserId" AS "Favoritesuser"
FROM "WF_ProcDef" d JOIN "FrLibrary" l ON l."id" = d."LibraryId"
JOIN "UserPermissionMaskDetails" u ON u."SSID" IN (l."SSID", l."ChildSSID") AND u."Mask" = 1024
LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1
LEFT JOIN "Favorites" f ON f."ObjectId" = d."SolutionId" AND f."UserId" = u."UserId";

-- FR_FileInfo_DataItemDetailsView: the data items (data files) with their authors' names, one row per user who may view
-- them (View, 4096, on their library, the data file's ScriptStoreId; its StoreId is the solution).
CREATE VIEW IF NOT EXISTS "DataItemDetailsView" AS
SELECT DISTINCT df."DataFileID" AS "DataFileID", df."Version" AS "Version", df."TeamspaceId" AS "TeamspaceId", df."State" AS "State", df."TenantId" AS "TenantId",
  df."ScriptName" AS "ScriptName", df."ScriptVersion" AS "ScriptVersion", df."ScriptStoreId" AS "ScriptStoreId", df."ReviewerId" AS "ReviewerId", df."RunnerId" AS "RunnerId",
  df."CreatedBy" AS "CreatedBy", df."TotalRows" AS "TotalRows", df."ErrorRows" AS "ErrorRows", df."AutoRunStatus" AS "AutoRunStatus", df."AutoRunMessage" AS "AutoRunMessage",
  df."CreatedDate" AS "CreatedDate", df."ModifiedBy" AS "ModifiedBy", df."ModifiedDate" AS "ModifiedDate", df."Comments" AS "Comments", df."Description" AS "Description",
  df."IsLatest" AS "IsLatest", df."Status" AS "Status", df."Locked" AS "Locked", df."FileName" AS "FileName", df."FileID" AS "FileID", df."Autorun" AS "Autorun",
  df."RunReason" AS "RunReason", df."SapSystemId" AS "SapSystemId", df."SapConnectionName" AS "SapConnectionName", df."SapClient" AS "SapClient", df."FileInfo" AS "FileInfo",
  df."DataReviewProcess" AS "DataReviewProcess", df."SystemPost" AS "SystemPost", df."AutoRunTime" AS "AutoRunTime", df."AutoRunAfterReview" AS "AutoRunAfterReview",
  df."StoreId" AS "StoreId", df."LockedBy" AS "LockedBy", df."MovedToCompleted" AS "MovedToCompleted", df."CompletedStoreId" AS "CompletedStoreId",
  df."PropPromotionValues" AS "PropPromotionValues", df."RowVersion" AS "RowVersion", c."DisplayName" AS "CreatedByDisplayName", m."DisplayName" AS "ModifiedByDisplayName",
  u."UserId" AS "UserId", df."SupportingDocs" AS "SupportingDocs"
FROM "FR_FileInfo_DataFiles" df JOIN "FrLibrary" l ON l."id" = df."ScriptStoreId"
JOIN "UserPermissionMaskDetails" u ON u."SSID" IN (l."SSID", l."ChildSSID") AND u."Mask" = 4096
LEFT JOIN "User" c ON c."UserId" = df."CreatedBy" LEFT JOIN "User" m ON m."UserId" = df."ModifiedBy";

-- UserFavoritesView: each user's favourite solutions, with the solution file's name and its library's type.
CREATE VIEW IF NOT EXISTS "UsersFavoritesView" AS
SELECT s."FileName" AS "Name", (SELECT d."Description" FROM "WF_ProcDef" d WHERE d."SolutionId" = f."ObjectId" ORDER BY d."Version" DESC LIMIT 1) AS "Description",
  f."ObjectType" AS "ObjectType", f."ObjectId" AS "SolutionId", f."UserId" AS "UserId", f."TenantId" AS "TenantId", s."TeamspaceID" AS "TeamspaceId",
  COALESCE(l."Type", 0) AS "LibraryType"
FROM "Favorites" f JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = f."ObjectId" AND s."IsLatest" = 1 LEFT JOIN "FrLibrary" l ON l."id" = s."LibraryId";

-- SapCredsView: each user's SAP credentials with their connection's server configuration.
CREATE VIEW IF NOT EXISTS "UserSapCredentialsDetail" AS
SELECT c."UserCredsId" AS "UserCredsId", c."ConnectionName" AS "ConnectionName", c."ConnectionDetail" AS "ConnectionDetail", c."CreatedBy" AS "CreatedBy",
  c."CreatedDate" AS "CreatedDate", c."ModifiedBy" AS "ModifiedBy", c."ModifiedDate" AS "ModifiedDate", s."ServerTypeId" AS "ServerTypeId", s."ScopeId" AS "ScopeId",
  s."ScopeRefId" AS "ScopeRefId", s."AuthType" AS "AuthType", s."AuthOptions" AS "AuthOptions", c."UserId" AS "UserId", c."ConnectionType" AS "ConnectionType"
FROM "UG_SapCreds" c LEFT JOIN "UG_SapServerConfiguration" s ON s."ConnectionName" = c."ConnectionName" AND s."TenantId" = c."TenantId";

-- The SAP connections of a tenant for which a user of the tenant has no credentials yet, one row per such user.
CREATE VIEW IF NOT EXISTS "SapConnectionNameView" AS
SELECT s."ConnectionName" AS "ConnectionName", s."ScopeId" AS "ScopeId", s."ScopeRefId" AS "ScopeRefId", s."AuthType" AS "AuthType", s."AuthOptions" AS "AuthOptions",
  u."UserId" AS "UserId"
FROM "UG_SapServerConfiguration" s JOIN "User" u ON u."TenantId" = s."TenantId"
WHERE NOT EXISTS (SELECT 1 FROM "UG_SapCreds" c WHERE c."TenantId" = s."TenantId" AND c."ConnectionName" = s."ConnectionName" AND c."UserId" = u."UserId");

-- Process and Assignment Views: the processes with their definition's kind.
CREATE VIEW IF NOT EXISTS "ProcessView" AS
SELECT p."ID" AS "Id", p."Name" AS "Name", p."CreationDate" AS "CreationDate", p."CompletionDate" AS "CompletionDate", COALESCE(d."ProcessType", 0) AS "Type",
  p."TaskItemTitle" AS "TaskItemTitle", p."Note" AS "Comments", p."Status" AS "Status", COALESCE(p."ParentProcessId", '00000000-0000-0000-0000-000000000000') AS "ParentProcessId",
  p."TeamspaceId" AS "TeamspaceId", p."TenantId" AS "TenantId", p."DefName" AS "DefName", p."IsForced" AS "IsForced", p."DueDate" AS "DueDate",
  p."DataFileId" AS "FileId", p."LibraryId" AS "StoreId", p."LibraryId" AS "LibraryId", d."DocOrForm" AS "DocOrForm", p."Originator" AS "Originator",
  COALESCE(d."SystemWorkflow", 0) AS "SystemWorkflow", p."ParentAssignmentId" AS "ParentAssignmentId"
FROM "WF_Process" p LEFT JOIN "WF_ProcDef" d ON d."ID" = p."DefId";

-- The assignments with their activity (definition) and process.
CREATE VIEW IF NOT EXISTS "AssignmentView" AS
SELECT a."ID" AS "Id", a."Actor" AS "Assignee", u."UserName" AS "AssigneeUserName", ad."Name" AS "ActivityName", a."AssignedDate" AS "AssignedDate",
  a."ReviewDate" AS "ReviewDate", a."DueDate" AS "DueDate", a."CompletedDate" AS "CompletedDate", a."Status" AS "status", a."Note" AS "Comments",
  a."ProcessId" AS "ProcessId", COALESCE(ad."Type", 0) AS "AssignmentType", ad."Performer" AS "Performer", a."InternalTag" AS "AssignmentTag",
  p."TeamspaceId" AS "TeamspaceId", p."TenantId" AS "TenantId", a."AllowAction" AS "AllowAction", a."TaskReleaseDate" AS "TaskReleaseDate",
  COALESCE(ad."BlockID", 0) AS "LoopOwner", ad."Performer" AS "PerformerDefName", a."AutoApproved" AS "AutoApproved",
  p."Name" AS "ProcessName", a."ActorUserId" AS "UserId", ad."PluginName" AS "PluginName", a."LoopIteration" AS "LoopIteration"
FROM "WF_Assignment" a JOIN "WF_Process" p ON p."ID" = a."ProcessId"
LEFT JOIN "WF_ActDef" ad ON ad."ProcDefID" = p."DefId" AND ad."InternalTag" = a."InternalTag" LEFT JOIN "User" u ON u."UserId" = a."ActorUserId";

-- The processes with their definition, status name and solution file, one row per user who may view the library's
-- solutions (View, 4096); the two derived sets (EF's TPT) name the processes of each kind by ID.
CREATE VIEW IF NOT EXISTS "ProcessDetailsView" AS
SELECT DISTINCT p."ID" AS "ID", p."DefId" AS "DefId", p."TenantId" AS "TenantId", p."TeamspaceId" AS "TeamspaceId", d."SolutionId" AS "SolutionId", p."Name" AS "Name",
  p."CreationDate" AS "CreationDate", p."DueDate" AS "DueDate", p."Originator" AS "Originator", p."CompletionDate" AS "CompletionDate", p."Status" AS "ProcessStatusCode",
  p."LibraryId" AS "LibraryId", p."SolutionId_LibraryId" AS "SolutionId_LibraryId", p."DefName" AS "DefName", p."LastApprover" AS "LastApprover",
  p."DataFileId" AS "DataFileId", p."TaskItemTitle" AS "TaskItemTitle", p."TimeStamp" AS "TimeStamp", p."MiscInfo" AS "MiscInfo", p."ParentProcessId" AS "ParentProcessId",
  p."InheritanceLabel" AS "InheritanceLabel", p."Note" AS "Note", p."IsForced" AS "IsForced", d."Status" AS "ProcDefStatus", d."Version" AS "ProcDefVersion",
  d."Duration" AS "ProcDefDuration", d."Author" AS "Author", d."ProcessType" AS "ProcessType", d."Description" AS "Description", d."DocOrForm" AS "DocOrForm",
  d."CreationDate" AS "ProcDefCreationDate", ps."Description" AS "ProcessStatus", u."UserId" AS "UserId", p."ProcessDataItemType" AS "ProcessDataItemType",
  COALESCE(d."SystemWorkflow", 0) AS "SystemWorkflow", COALESCE(s."ComposerPkgID", '00000000-0000-0000-0000-000000000000') AS "ComposerPkgId",
  d."HasZenteVexPostProcessView" AS "HasZenteVexPostProcessView", d."HasZenteVexProcessStatusView" AS "HasZenteVexProcessStatusView",
  d."HasZenteVexResubmitView" AS "HasZenteVexResubmitView", p."TaskItemTitle" AS "ExternalFileName", d."DefaultViewName" AS "DefaultViewName"
FROM "WF_Process" p JOIN "WF_ProcDef" d ON d."ID" = p."DefId" JOIN "FrLibrary" l ON l."id" = d."LibraryId"
JOIN "UserPermissionMaskDetails" u ON u."SSID" IN (l."SSID", l."ChildSSID") AND u."Mask" = 4096
LEFT JOIN "WF_ProcessStatus" ps ON ps."Code" = p."Status" LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1;

-- The processes whose data item carries access rows of its own (DataItemAccessUsers).
CREATE VIEW IF NOT EXISTS "ProcessDetailsView_DataItemPermission" AS
SELECT DISTINCT p."ID" AS "ID" FROM "WF_Process" p WHERE EXISTS (SELECT 1 FROM "DataItemAccessUsers" a WHERE a."DataitemId" = p."DataFileId");

-- The processes read without a data item's own permissions.
CREATE VIEW IF NOT EXISTS "ProcessDetailsView_withoutPermission" AS
SELECT p."ID" AS "ID" FROM "WF_Process" p;

-- The open tasks (assignments not completed) of each user, with their process, activity and solution.
CREATE VIEW IF NOT EXISTS "UserTaskDetails" AS
SELECT a."ID" AS "Id", a."AllowAction" AS "AllowAction", COALESCE(ad."AllowAddTeam", 0) AS "AllowTeamAddition", COALESCE(ad."AllowReassign", 0) AS "AllowReassignment",
  COALESCE(ad."AllowReplace", 0) AS "AllowReplacement", a."Actor" AS "AssignedTo", COALESCE(ad."CommentRequirement", 0) AS "CommentRequirement", a."Note" AS "Comments",
  p."CreationDate" AS "CreatedDate", d."Description" AS "Description", p."DataFileId" AS "FileId", p."TaskItemTitle" AS "FileName", p."LibraryId" AS "ListId",
  COALESCE(ad."RequireReview", 0) AS "RequireReview", a."ReviewDate" AS "ReviewDate", a."Status" AS "StatusType", p."Name" AS "Title", p."ID" AS "UniqueId",
  NULL AS "WorkflowLink", a."ActorUserId" AS "UserId", p."TenantId" AS "TenantId", p."TeamspaceId" AS "TeamspaceId", a."ID" AS "AssignmentId", p."ID" AS "ProcessId",
  ad."ScriptName" AS "ScriptName", p."DefName" AS "DefName", a."DueDate" AS "DueDate", a."AssignedDate" AS "AssignedDate", COALESCE(d."SystemWorkflow", 0) AS "SystemWorkflow",
  u."FirstName" AS "FirstName", u."LastName" AS "LastName", COALESCE(ad."Type", 0) AS "AssignmentType", p."ProcessDataItemType" AS "ProcessDataItemType",
  COALESCE(d."LibraryId", p."LibraryId") AS "SolutionLibraryId", COALESCE(s."ComposerPkgID", '00000000-0000-0000-0000-000000000000') AS "ComposerPkgId",
  0 AS "HasExternalFile", d."DefaultViewName" AS "DefaultViewName", p."DefId" AS "ProcDefId", ad."FormView" AS "FormView", a."InternalTag" AS "InternalTag",
  a."TaskReleaseDate" AS "TaskReleaseDate"
FROM "WF_Assignment" a JOIN "WF_Process" p ON p."ID" = a."ProcessId" LEFT JOIN "WF_ProcDef" d ON d."ID" = p."DefId"
LEFT JOIN "WF_ActDef" ad ON ad."ProcDefID" = p."DefId" AND ad."InternalTag" = a."InternalTag" LEFT JOIN "User" u ON u."UserId" = a."ActorUserId"
LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1
WHERE a."CompletedDate" IS NULL;

-- ExcelSolutionDetails: the Excel workflows' solutions with the library of their data files.
CREATE VIEW IF NOT EXISTS "ExcelQueryDetails" AS
SELECT l."id" AS "DataFileLibraryId", l."Name" AS "DataFileLibraryName", d."SolutionId" AS "SolutionId", d."Name" AS "SolutionName",
  d."TenantId" AS "TenantId", l."TeamspaceId" AS "TeamspaceId"
FROM "WF_ProcDef" d JOIN "FrLibrary" l ON l."id" = d."LibraryId" WHERE d."IsExcelWorkflow" = 1;

-- The assignments with their activity's name, and whether the life-cycle job has processed them (ASSIGNMENT_LifeCycle).
CREATE VIEW IF NOT EXISTS "AssignmentViewLifeCycle" AS
SELECT a."ID" AS "ID", COALESCE(ad."Name", p."Name") AS "Name", a."InternalTag" AS "InternalTag", a."AssignedDate" AS "AssignedDate", a."CompletedDate" AS "CompletedDate",
  lc."ID" IS NOT NULL AS "ProcessedAssignment", p."DefId" AS "ProcDefID", a."ProcessId" AS "ProcessId", lc."ProcessTime" AS "ProcessTime", a."Actor" AS "Actor",
  a."ActorUserId" AS "ActorUserId", a."SolutionID" AS "SolutionId"
FROM "WF_Assignment" a JOIN "WF_Process" p ON p."ID" = a."ProcessId"
LEFT JOIN "WF_ActDef" ad ON ad."ProcDefID" = p."DefId" AND ad."InternalTag" = a."InternalTag" LEFT JOIN "ASSIGNMENT_LifeCycle" lc ON lc."AssignmentId" = a."ID";

-- The drafts (WF_Drafts) with their process definition and solution file; the user is the draft's author.
CREATE VIEW IF NOT EXISTS "DraftView" AS
SELECT dr."Id" AS "Id", dr."TenantId" AS "TenantId", dr."TeamspaceId" AS "TeamspaceId", dr."ProcDefName" AS "Name", dr."DataItemId" AS "DataItemId",
  dr."ProcDefId" AS "ProcDefId", COALESCE(s."ComposerPkgID", '00000000-0000-0000-0000-000000000000') AS "SolutionId", dr."CreatedBy" AS "CreatedBy",
  dr."CreationDate" AS "CreationDate", d."ID" AS "DefinitionId", NULL AS "Description", d."Description" AS "DefDescription", d."Status" AS "Status",
  d."Version" AS "Version", d."HasZenteVexPreProcessView" AS "HasZenteVexPreProcessView", d."DefaultViewName" AS "DefaultViewName",
  dr."CreationDate" AS "ModifiedDate", dr."CreatedBy" AS "UserId", d."SolutionId" AS "ScriptSolutionId", s."FileName" AS "FileName",
  COALESCE(d."LibraryId", '00000000-0000-0000-0000-000000000000') AS "LibraryId"
FROM "WF_Drafts" dr JOIN "WF_ProcDef" d ON d."ID" = dr."ProcDefId"
LEFT JOIN "FR_FileInfo_ComposerPkg" s ON s."ExcelSolutionId" = d."SolutionId" AND s."IsLatest" = 1;

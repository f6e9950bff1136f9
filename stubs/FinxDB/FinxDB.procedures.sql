-- Stand-in for the FinX database (FinxDB, SQL Server): not that database. FinxDB's stored procedures that the FinX code calls,
-- in SQLite form, one block a procedure from its line `-- PROCEDURE Name` (lines `-- PROCEDURE Name` that follow each other
-- name one block; FinxSqliteCommand runs the block for the call): `@name` is the caller's parameter of that name (null when
-- the caller doesn't pass it); a SELECT whose columns are all named `@name` writes the caller's output parameters; a
-- table-valued parameter is the temp table named as the parameter.

-- PROCEDURE GetTeamspacesOfUser
-- The user's teamspaces (017 TeamSpaceRepository.GetUsersTeamspace, UG's MyTeamspaces and the 008 client's Get): the enabled
-- teamspaces of the user's tenant on which the user holds AccessTeamspace (16), as TeamSpaceRepository.GetByAccess reads it.
SELECT t."TeamSpaceId" AS "TeamspaceId", t."Name", t."Type"
FROM "UG_TeamSpace" t
JOIN "User" u ON u."UserId" = @UserId AND u."TenantId" = t."TenantId"
WHERE t."State" = 0
  AND EXISTS (SELECT 1 FROM "UserPermissionMaskDetails" p WHERE p."UserId" = u."UserId" AND p."SSID" = t."SSID" AND p."Mask" = 16);

-- ==== FR ====

-- PROCEDURE CreateLibrary
-- Makes a library of the teamspace (017 LibraryRepository.SaveLibraryAsync: POST api/v1/fr/library) and answers its
-- FrLibrary row: active (State 0), with an SSID of its own and a ChildSSID for the solutions it holds. The default roles a
-- new secured object gets (as 019 SolutionService.CreateSolutionUniquePermission gives them): Owner for the tenant's
-- SystemAdministrator group, the teamspace's CentralApplicationAdmin group and the creator's groups of the teamspace, and
-- Visitor/Auditor for the tenant's Visitor/Auditor group, on the library and on its solutions.
DROP TABLE IF EXISTS temp."FR_NewLibrary";
CREATE TEMP TABLE "FR_NewLibrary" ("id" TEXT, "SSID" TEXT, "ChildSSID" TEXT);
INSERT INTO temp."FR_NewLibrary" VALUES (newid(), newid(), newid());
INSERT INTO "FrLibrary" ("id", "TeamspaceId", "TenantId", "Name", "Description", "Type", "State", "Versioning", "WorkflowType",
    "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SSID", "ChildSSID")
  SELECT n."id", @TeamSpaceId, @TenantId, @Name, @Description, @Type, 0, @Versioning, @WorkflowType,
    @CreatedBy, datetime('now'), @CreatedBy, datetime('now'), n."SSID", n."ChildSSID" FROM temp."FR_NewLibrary" n;
INSERT OR IGNORE INTO "GroupRoleMap" ("GroupID", "RoleID", "SSID")
  SELECT g."GroupId", r."RoleID", s."SSID"
  FROM "Group" g
  JOIN "RoleMask" r ON r."RoleCodeName" = CASE g."Name" WHEN 'Visitor/Auditor' THEN 'Visitor/Auditor' ELSE 'Owner' END
  CROSS JOIN (SELECT "SSID" FROM temp."FR_NewLibrary" UNION ALL SELECT "ChildSSID" FROM temp."FR_NewLibrary") s
  WHERE g."TenantId" = @TenantId AND g."State" = 0
    AND ((g."Name" IN ('SystemAdministrator', 'Visitor/Auditor') AND g."SSID" IN (SELECT "SSID" FROM "UG_Tenant" WHERE "TenantId" = @TenantId))
      OR (g."SSID" IN (SELECT "SSID" FROM "UG_TeamSpace" WHERE "TeamSpaceId" = @TeamSpaceId)
        AND (g."Name" = 'CentralApplicationAdmin' OR g."GroupId" IN (SELECT "GroupId" FROM "UserGroup" WHERE "UserId" = @CreatedBy))));
SELECT l."id", l."TeamspaceId", l."TenantId", l."Name", l."Description", l."Type", l."State", l."Versioning", l."WorkflowType",
    l."WorkflowName", l."CreatedBy", l."CreatedDate", l."ModifiedBy", l."ModifiedDate", l."PropPromotionMetadata", l."RowVersion",
    l."SSID", l."ChildSSID"
  FROM "FrLibrary" l JOIN temp."FR_NewLibrary" n ON l."id" = n."id";

-- PROCEDURE CheckIfObjectCanBeDeleted
-- The delete check of libraries (017 LibraryRepository: POST api/v1/fr/library/delete/validate and .../library/delete),
-- solutions (FileInfoScriptRepository: the reference solutions' delete routes), data items (FileInfoDataFileRepository,
-- FileInfoScriptRepository) and teamspaces (027 TeamSpaceRepository: POST api/v1/ug/Teamspaces/delete/validate).
-- @ObjectId: the ids, comma-separated; @ObjectType: 017/025 ItemLevel (1 data item, 2 solution, 3 library, 4 and 5 teamspace).
-- What still blocks a delete: a data item that a user holds locked; a solution that holds active data items; a library that
-- holds active solutions, solution packages or data items; a teamspace that holds any of those.
-- @CannotbeDeleted is read by every caller as "may be deleted" (1: the objects may go, 0: refused); @Logs names what blocks.
DROP TABLE IF EXISTS temp."FR_DeleteBlock";
CREATE TEMP TABLE "FR_DeleteBlock" ("Reason" TEXT);
INSERT INTO temp."FR_DeleteBlock"
  SELECT 'Data item ' || d."FileName" || ' is locked'
  FROM "FR_FileInfo_DataFiles" d
  WHERE @ObjectType = 1 AND d."IsLatest" = 1 AND d."Locked" = 1
    AND instr(',' || lower(replace(@ObjectId, ' ', '')) || ',', ',' || lower(d."DataFileID") || ',') > 0;
INSERT INTO temp."FR_DeleteBlock"
  SELECT 'Solution ' || s."FileName" || ' holds ' || count(*) || ' data item(s)'
  FROM "FR_FileInfo_ScriptFiles" s JOIN "FR_FileInfo_DataFiles" d ON d."StoreId" = s."ScriptId" AND d."IsLatest" = 1 AND d."State" = 0
  WHERE @ObjectType = 2 AND s."IsLatest" = 1
    AND instr(',' || lower(replace(@ObjectId, ' ', '')) || ',', ',' || lower(s."ScriptId") || ',') > 0
  GROUP BY s."ScriptId", s."FileName";
INSERT INTO temp."FR_DeleteBlock"
  SELECT CASE WHEN @ObjectType = 3 THEN 'Library ' || l."Name" ELSE 'Teamspace ' || l."TeamspaceId" || ', library ' || l."Name" END
      || ' holds ' || c."Items" || ' ' || c."Kind"
  FROM "FrLibrary" l
  JOIN (SELECT "StoreId" AS "LibraryId", count(*) AS "Items", 'solution(s)' AS "Kind" FROM "FR_FileInfo_ScriptFiles"
          WHERE "State" = 0 AND "IsLatest" = 1 GROUP BY "StoreId"
        UNION ALL SELECT "LibraryId", count(*), 'solution package(s)' FROM "FR_FileInfo_ComposerPkg"
          WHERE "State" <> 2 AND "IsLatest" = 1 GROUP BY "LibraryId"
        UNION ALL SELECT "ScriptStoreId", count(*), 'data item(s)' FROM "FR_FileInfo_DataFiles"
          WHERE "State" = 0 AND "IsLatest" = 1 GROUP BY "ScriptStoreId") c ON c."LibraryId" = l."id"
  WHERE l."State" = 0 AND instr(',' || lower(replace(@ObjectId, ' ', '')) || ',',
      ',' || lower(CASE WHEN @ObjectType = 3 THEN l."id" WHEN @ObjectType IN (4, 5) THEN l."TeamspaceId" END) || ',') > 0;
SELECT CASE WHEN EXISTS (SELECT 1 FROM temp."FR_DeleteBlock") THEN 0 ELSE 1 END AS "@CannotbeDeleted",
    coalesce((SELECT group_concat("Reason", '; ') FROM temp."FR_DeleteBlock"), '') AS "@Logs";

-- PROCEDURE GetScriptByIdVersion
-- PROCEDURE GetScriptById
-- A solution (script) of the teamspace with its parts, in five result sets, read in this order by 017
-- FileInfoScriptRepository (GetScriptById, GetScriptWithInfoOnly, GetScriptByName, GetSolutionWithoutContentByIdAsync):
-- its header (ScriptFileInfoEnt), its script files with their content (ScriptMetaInfoEntRaw), its data template with content
-- (DataTemplate...Ent), its supporting documents (SupportingDocumentEnt) and its input files (InputFileEnt).
-- The latest active version, by @scriptId in the library @StoreId (GET .../library/{libraryId}/solutions/{solutionid},
-- .../content, .../scripts/{scriptfileid}), or, when @scriptId is NULL, by name: @filename in the library named
-- @libraryname (GET api/v1/fr/library/solutions/content?solutionname&libraryname; any library when no name is given).
-- GetScriptByIdVersion passes @version: that version instead of the latest (017 FileInfoScriptRepository.GetScriptWithInfoOnlyVersion:
-- GET .../solutions/{solutionid}/ver/{version}/content and .../ver/{version}/scripts/{scriptfileid}).
DROP TABLE IF EXISTS temp."FR_Script";
CREATE TEMP TABLE "FR_Script" ("ScriptId" TEXT, "Version" INTEGER);
INSERT INTO temp."FR_Script"
  SELECT s."ScriptId", s."Version" FROM "FR_FileInfo_ScriptFiles" s
  WHERE s."TenantId" = @tenantId AND s."TeamspaceId" = @teamspaceId AND s."State" = 0
    AND (CASE WHEN @version IS NULL THEN s."IsLatest" = 1 ELSE s."Version" = @version END)
    AND ((@scriptId IS NOT NULL AND s."ScriptId" = @scriptId AND s."StoreId" = @StoreId)
      OR (@scriptId IS NULL AND s."FileName" = @filename AND (@libraryname IS NULL OR s."StoreId" IN (SELECT l."id" FROM "FrLibrary" l
          WHERE l."Name" = @libraryname AND l."TenantId" = @tenantId AND l."TeamspaceId" = @teamspaceId AND l."State" = 0))))
  LIMIT 1;
SELECT s."TeamspaceId", s."ScriptId" AS "FileId", s."TenantId", s."StoreId", s."Description", s."Comments", s."FileName" AS "Title",
    s."DataTemplateStoreId", s."DataTemplateName", s."ScriptType", s."CreatedBy", cu."DisplayName" AS "CreatedByDisplayName", s."CreatedDate",
    s."ModifiedBy", mu."DisplayName" AS "ModifiedByDisplayName", s."ModifiedDate", s."FileAsAttachment", s."DataReviewProcess",
    s."DataReviewProcessName", s."PublishAsWebService", s."ReviewerId", s."SystemUsageLevel", s."Autorun", s."SapSystemId" AS "SapSystemID",
    s."SapConnectionName", s."SapClient", s."SystemPost", s."Runnable", s."RunnerRequired", s."Status", s."Locked", s."Version", s."IsLatest",
    s."DataTemplateID", s."DataTemplateVersion", s."MultipleScriptType",
    nullif(trim(coalesce(cu."FirstName", '') || ' ' || coalesce(cu."LastName", '')), '') AS "CreatedByFullName",
    nullif(trim(coalesce(mu."FirstName", '') || ' ' || coalesce(mu."LastName", '')), '') AS "ModifiedByFullName"
  FROM temp."FR_Script" k JOIN "FR_FileInfo_ScriptFiles" s ON s."ScriptId" = k."ScriptId" AND s."Version" = k."Version"
  LEFT JOIN "User" cu ON cu."UserId" = s."CreatedBy" LEFT JOIN "User" mu ON mu."UserId" = s."ModifiedBy";
SELECT m."Id" AS "FileId", m."Version", 0 AS "State", m."FileName" AS "Title", m."SAPObject", m."ClientData", m."DataSource", m."RecordingMode",
    m."ScriptId" AS "ParentFileId", m."ScriptOrder", b."FileContent", m."FileID" AS "BlobFileId", m."BlobType"
  FROM temp."FR_Script" k JOIN "FR_MetaInfo_ScriptFiles" m ON m."ScriptId" = k."ScriptId" AND m."Version" = k."Version"
  LEFT JOIN "FR_FileBlob_ScriptFiles" b ON b."FileID" = m."FileID"
  ORDER BY m."ScriptOrder";
SELECT t."TeamspaceId", t."DataTemplateID" AS "FileId", t."Version" AS "DataTemplateVersion", t."TenantId", t."Version", t."CreatedBy",
    t."CreatedDate", t."ModifiedBy", t."ModifiedDate", t."IsLatest", t."Locked", t."FileName" AS "Title", t."StoreId", b."FileContent",
    cu."DisplayName" AS "CreatedByDisplayName", mu."DisplayName" AS "ModifiedByDisplayName",
    nullif(trim(coalesce(cu."FirstName", '') || ' ' || coalesce(cu."LastName", '')), '') AS "CreatedByFullName",
    nullif(trim(coalesce(mu."FirstName", '') || ' ' || coalesce(mu."LastName", '')), '') AS "ModifiedByFullName"
  FROM temp."FR_Script" k JOIN "FR_FileInfo_ScriptFiles" s ON s."ScriptId" = k."ScriptId" AND s."Version" = k."Version"
  JOIN "FR_FileInfo_DataTemplates" t ON t."DataTemplateID" = s."DataTemplateID" AND t."Version" = s."DataTemplateVersion"
  LEFT JOIN "FR_FileBlob_DataTemplates" b ON b."FileID" = t."FileID"
  LEFT JOIN "User" cu ON cu."UserId" = t."CreatedBy" LEFT JOIN "User" mu ON mu."UserId" = t."ModifiedBy";
SELECT d."TeamspaceId", d."SupportingDocumentID" AS "FileId", d."State", d."TenantId", d."Version", d."CreatedBy", d."CreatedDate",
    d."ModifiedBy", d."ModifiedDate", d."IsLatest", d."Locked", d."FileName" AS "Title", d."FileName", d."StoreId" AS "StoreRefId"
  FROM temp."FR_Script" k JOIN "FR_Map_ScriptSupportingDocs" x ON x."ScriptId" = k."ScriptId" AND x."Version" = k."Version"
  JOIN "FR_FileInfo_SupportingDocuments" d ON d."SupportingDocumentID" = x."SuportingDocumentID";
SELECT f."TeamspaceId", f."InputFileID" AS "FileId", f."TenantId", f."Version", f."CreatedBy", f."CreatedDate", f."ModifiedBy",
    f."ModifiedDate", f."IsLatest", f."Locked", f."FileName" AS "Title", f."StoreId" AS "StoreRefId"
  FROM temp."FR_Script" k JOIN "FR_Map_ScriptInputFiles" x ON x."ScriptId" = k."ScriptId" AND x."Version" = k."Version"
  JOIN "FR_FileInfo_InputFiles" f ON f."InputFileID" = x."InputFileID";

-- PROCEDURE GetDataTemplateById
-- The data template of a solution with its content, and the solution's run settings, in two result sets (017
-- FileInfoScriptRepository.GetDataTemplateById: GET .../library/{libraryId}/solutions/{solutionid}/template/content):
-- the latest version of template @datatemplateId stored for the solution @StoreId (DataTemplateWithFileEnt), then the
-- solution's latest version (ScriptFileListItemEnt).
SELECT t."TeamspaceId", t."DataTemplateID" AS "FileId", t."Version" AS "DataTemplateVersion", t."TenantId", t."Version", t."CreatedBy",
    t."CreatedDate", t."ModifiedBy", t."ModifiedDate", t."IsLatest", t."Locked", t."FileName" AS "Title", t."StoreId", b."FileContent",
    cu."DisplayName" AS "CreatedByDisplayName", mu."DisplayName" AS "ModifiedByDisplayName",
    nullif(trim(coalesce(cu."FirstName", '') || ' ' || coalesce(cu."LastName", '')), '') AS "CreatedByFullName",
    nullif(trim(coalesce(mu."FirstName", '') || ' ' || coalesce(mu."LastName", '')), '') AS "ModifiedByFullName"
  FROM "FR_FileInfo_DataTemplates" t
  LEFT JOIN "FR_FileBlob_DataTemplates" b ON b."FileID" = t."FileID"
  LEFT JOIN "User" cu ON cu."UserId" = t."CreatedBy" LEFT JOIN "User" mu ON mu."UserId" = t."ModifiedBy"
  WHERE t."TenantId" = @tenantId AND t."TeamspaceId" = @teamspaceId AND t."StoreId" = @StoreId AND t."DataTemplateID" = @datatemplateId
    AND t."IsLatest" = 1
  LIMIT 1;
SELECT s."Autorun", s."SapSystemId" AS "SapSystemID", s."SapConnectionName", s."SapClient", s."DataReviewProcess", s."SystemPost"
  FROM "FR_FileInfo_ScriptFiles" s
  WHERE s."TenantId" = @tenantId AND s."TeamspaceId" = @teamspaceId AND s."ScriptId" = @StoreId AND s."IsLatest" = 1
  LIMIT 1;

-- PROCEDURE GetDataFileById
-- A data item with its content and its supporting documents, in two result sets (017 FileInfoDataFileRepository.GetDataFileById:
-- GET .../solutions/{solutionid}/dataitem/{itemid}/content, GET api/v1/fr/downloadfile/{libraryId}/{fileId} and .../admin, and
-- the plug-ins that read a data item): the latest version of data item @datafileId of the solution @StoreId (a data item's
-- StoreId is its solution) that is not marked for deletion (DataFileWithFileEnt), then that version's supporting documents.
DROP TABLE IF EXISTS temp."FR_DataFile";
CREATE TEMP TABLE "FR_DataFile" ("DataFileID" TEXT, "Version" INTEGER);
INSERT INTO temp."FR_DataFile"
  SELECT d."DataFileID", d."Version" FROM "FR_FileInfo_DataFiles" d
  WHERE d."TenantId" = @tenantId AND d."TeamspaceId" = @teamspaceId AND d."StoreId" = @StoreId AND d."DataFileID" = @datafileId
    AND d."IsLatest" = 1 AND d."State" <> 2
  LIMIT 1;
SELECT d."TeamspaceId", d."DataFileID" AS "FileId", d."TenantId", d."Version", d."CreatedBy", d."Description", d."CreatedDate",
    d."ModifiedBy", d."ModifiedDate", d."Autorun", d."AutoRunAfterReview", d."RunReason", d."SapSystemId", d."SapConnectionName",
    d."SapClient", d."SystemPost", d."AutoRunTime", d."DataReviewProcess", d."ScriptName", d."ErrorRows", d."TotalRows",
    d."ScriptStoreId", d."ScriptVersion", d."AutoRunStatus", d."AutoRunMessage", d."ReviewerId", d."RunnerId", d."IsLatest",
    d."Status", d."Locked", d."FileName" AS "Title", d."StoreId", lu."FirstName" AS "LockedByFirstName", lu."LastName" AS "LockedByLastName",
    d."FileInfo", d."FormXml", d."AttachmentXml", cu."DisplayName" AS "CreatedByDisplayName", mu."DisplayName" AS "ModifiedByDisplayName",
    b."FileContent"
  FROM temp."FR_DataFile" k JOIN "FR_FileInfo_DataFiles" d ON d."DataFileID" = k."DataFileID" AND d."Version" = k."Version"
  LEFT JOIN "FR_FileBlob_DataFiles" b ON b."FileID" = d."FileID"
  LEFT JOIN "User" cu ON cu."UserId" = d."CreatedBy" LEFT JOIN "User" mu ON mu."UserId" = d."ModifiedBy"
  LEFT JOIN "User" lu ON lu."UserId" = d."LockedBy";
SELECT s."TeamspaceId", s."SupportingDocumentID" AS "FileId", s."State", s."TenantId", s."Version", s."CreatedBy", s."CreatedDate",
    s."ModifiedBy", s."ModifiedDate", s."IsLatest", s."Locked", s."FileName" AS "Title", s."FileName", s."StoreId" AS "StoreRefId"
  FROM temp."FR_DataFile" k JOIN "FR_Map_DataFileSupportingDocs" x ON x."DataFileID" = k."DataFileID" AND x."Version" = k."Version"
  JOIN "FR_FileInfo_SupportingDocuments" s ON s."SupportingDocumentID" = x."SuportingDocumentID";

-- PROCEDURE GetDataDictionaryByName
-- A data dictionary of the teamspace by name, for a user, in two result sets (017 FileInfoDataDictionaryRepository
-- .GetDataDictionaryByName: GET api/v1/fr/DataDictionary?FileName=): a row (Access) when the user may read it, then the
-- latest version with its content (DataDictionaryWithFileEnt). The user may read a dictionary he made, or one whose library
-- he holds @mask on (the caller passes View); with no dictionary of that name the Access row comes, and no dictionary.
DROP TABLE IF EXISTS temp."FR_Dictionary";
CREATE TEMP TABLE "FR_Dictionary" ("DataDictionaryFileID" TEXT, "Version" INTEGER, "Allowed" INTEGER);
INSERT INTO temp."FR_Dictionary"
  SELECT d."DataDictionaryFileID", d."Version", d."CreatedBy" = @userId OR EXISTS (SELECT 1 FROM "FrLibrary" l
      JOIN "UserPermissionMaskDetails" p ON p."SSID" = l."SSID" AND p."UserId" = @userId AND (p."Mask" & @mask) = @mask
      WHERE l."id" = d."StoreId")
  FROM "FR_FileInfo_DataDictionary" d
  WHERE d."TenantId" = @tenantId AND d."TeamspaceId" = @teamspaceId AND d."FileName" = @filename AND d."IsLatest" = 1
  LIMIT 1;
SELECT 1 AS "Access" WHERE NOT EXISTS (SELECT 1 FROM temp."FR_Dictionary" WHERE "Allowed" = 0);
SELECT d."TeamspaceId", d."DataDictionaryFileID" AS "FileId", d."TenantId", d."Version", d."CreatedBy", d."CreatedDate", d."ModifiedBy",
    d."ModifiedDate", d."IsLatest", d."Locked", d."FileName" AS "Title", d."StoreId" AS "StoreRefId", d."DictionaryType", d."SAPClient",
    d."SAPSystemID", cu."DisplayName" AS "CreatedByDisplayName", mu."DisplayName" AS "ModifiedByDisplayName", b."FileContent"
  FROM temp."FR_Dictionary" k JOIN "FR_FileInfo_DataDictionary" d ON d."DataDictionaryFileID" = k."DataDictionaryFileID" AND d."Version" = k."Version"
  LEFT JOIN "FR_FileBlob_DataDictionary" b ON b."FileID" = d."FileID"
  LEFT JOIN "User" cu ON cu."UserId" = d."CreatedBy" LEFT JOIN "User" mu ON mu."UserId" = d."ModifiedBy";

-- PROCEDURE Proc_FinxSearchSolutionPermissions
-- The permissions a user (@PrincipalId) holds on a solution (019 SolutionService.GetUserSolutionPermissionPermissionsAsync:
-- GET .../library/{libraryId}/solutions/{solutionid}/userpermissions): one row of the content bits (014 EnumAuthorization
-- Create 1024, Review 2048, View 4096, Abort 8192, Manage 16384, AccessContent 32768) he holds on the solution's SSID (its
-- library's ChildSSID, or its own under unique permissions); no row when he holds none there.
SELECT max((p."Mask" & 1024) <> 0) AS "Create", max((p."Mask" & 2048) <> 0) AS "Review", max((p."Mask" & 4096) <> 0) AS "View",
    max((p."Mask" & 8192) <> 0) AS "Abort", max((p."Mask" & 16384) <> 0) AS "Manage", max((p."Mask" & 32768) <> 0) AS "AccessContent"
  FROM "FR_FileInfo_ScriptFiles" s JOIN "UserPermissionMaskDetails" p ON p."SSID" = s."SSID" AND p."UserId" = @PrincipalId
  WHERE s."TeamspaceId" = @TeamspaceId AND s."StoreId" = @LibraryId AND s."ScriptId" = @SolutionId AND s."IsLatest" = 1 AND s."State" = 0
  GROUP BY s."ScriptId";

-- PROCEDURE Proc_FinxGetLibraryPermission
-- The permissions a library gives (019 SolutionService.GetUserSolutionPermissionPermissionsAsync with
-- IncludeLibraryPermissions=true; not per user, as its caller says): one row of the content bits of the roles its groups
-- hold on the library's SSID (GroupRoleMap, RoleMask), as in Proc_FinxSearchSolutionPermissions; no row without any.
SELECT max((r."Mask" & 1024) <> 0) AS "Create", max((r."Mask" & 2048) <> 0) AS "Review", max((r."Mask" & 4096) <> 0) AS "View",
    max((r."Mask" & 8192) <> 0) AS "Abort", max((r."Mask" & 16384) <> 0) AS "Manage", max((r."Mask" & 32768) <> 0) AS "AccessContent"
  FROM "FrLibrary" l JOIN "GroupRoleMap" g ON g."SSID" = l."SSID" JOIN "RoleMask" r ON r."RoleID" = g."RoleID"
  WHERE l."id" = @LibraryId AND l."TeamspaceId" = @TeamspaceId AND l."State" = 0
  GROUP BY l."id";

-- PROCEDURE SolutionListwithDataCount
-- The solutions of the teamspace a user may view, with their number of active data items and whether he marked them as
-- favourite (017 FileInfoScriptRepository.GetAppSolutionswithDataItemCount: POST api/v1/fr/GetSolutionWithDataCount,
-- AppSolutionsWithDataItemCount; the count comes as ProcessCount). The latest active solutions of active libraries, on whose
-- own or library SSID the user holds View (4096). @Filters: the library types to list (025 LibraryType), comma-separated or
-- as a JSON array; empty lists all.
SELECT s."FileName" AS "SolutionName", l."id" AS "LibraryId", l."Name" AS "LibraryName", s."ScriptId" AS "SolutionId",
    (SELECT count(*) FROM "FR_FileInfo_DataFiles" d WHERE d."StoreId" = s."ScriptId" AND d."IsLatest" = 1 AND d."State" = 0) AS "ProcessCount",
    EXISTS (SELECT 1 FROM "Favorites" f WHERE f."UserId" = @UserId AND f."ObjectId" = s."ScriptId") AS "Favorite", l."Type" AS "LibraryType"
  FROM "FR_FileInfo_ScriptFiles" s JOIN "FrLibrary" l ON l."id" = s."StoreId" AND l."TeamspaceId" = s."TeamspaceId" AND l."State" = 0
  WHERE s."TenantId" = @TenantId AND s."TeamspaceId" = @TeamspaceId AND s."IsLatest" = 1 AND s."State" = 0
    AND EXISTS (SELECT 1 FROM "UserPermissionMaskDetails" p WHERE p."UserId" = @UserId AND p."SSID" IN (s."SSID", l."SSID") AND (p."Mask" & 4096) <> 0)
    AND (replace(replace(replace(replace(replace(coalesce(@Filters, ''), '[', ''), ']', ''), ' ', ''), char(10), ''), char(13), '') = ''
      OR instr(',' || replace(replace(replace(replace(replace(@Filters, '[', ''), ']', ''), ' ', ''), char(10), ''), char(13), '') || ',',
        ',' || l."Type" || ',') > 0)
  ORDER BY s."FileName";

-- ==== WF ====

-- PROCEDURE WS_UpdateAssignmentLockedStatus
-- Locks or releases a task (017 TaskQueryRepository.LockTask and AssignmentRepository.LockTask: POST api/v1/wf/Task/lock, and
-- the form's markup when its swimlane locks by task): the assignment's release date, DateTime.MaxValue to lock, NULL to
-- release. The callers take the lock only when exactly one row changed.
UPDATE "WF_Assignment" SET "TaskReleaseDate" = @TaskReleaseDate
WHERE "ID" = @AssignmentId AND "ProcessId" = @ProcessId AND "InternalTag" = @internaltag;

-- PROCEDURE CheckPermissionOnParameter
-- Whether the user holds the permission @InputPermission (its bits in PermissionMask; a name without a row there is held by
-- no one) on the object @ParamValue names, @solutionAuthLevel being 014's SolutionAuthLevel: 0 a library (the bits of the
-- user's roles on its SSID or ChildSSID), 4 a data item (the item's own mask for the user in DataItemAccessUsers, and the
-- bits on the library that stores it or runs a process on it). 017 AuthorizationRepository.CheckPermissionOnParameter:
-- completing or reassigning another's task and cancelling another's process (Manage_Data_File, Cancel_A_Task on the data
-- item), OdataWF getsolutionprocesses (DataItemManage on the library: the full list, else the user's own).
WITH "Held" ("Mask") AS (
  SELECT u."Mask" FROM "UserPermissionMaskDetails" u JOIN "FrLibrary" l ON u."SSID" IN (l."SSID", l."ChildSSID")
  WHERE u."UserId" = @UserID AND (
    (@solutionAuthLevel = 0 AND l."id" = @ParamValue)
    OR (@solutionAuthLevel = 4 AND l."id" IN (SELECT f."StoreId" FROM "FR_FileInfo_DataFiles" f WHERE f."DataFileID" = @ParamValue
                                               UNION SELECT p."LibraryId" FROM "WF_Process" p WHERE p."DataFileId" = @ParamValue)))
  UNION
  SELECT a."Mask" FROM "DataItemAccessUsers" a WHERE @solutionAuthLevel = 4 AND a."DataitemId" = @ParamValue AND a."UserId" = @UserID)
SELECT EXISTS (SELECT 1 FROM "PermissionMask" p JOIN "Held" h ON (h."Mask" & p."Mask") = p."Mask" WHERE p."Permissions" = @InputPermission) AS "@Outputbit";

-- PROCEDURE GetPermissionMasksOfDataItemByUser
-- The masks the user holds on a data item (017 UserRepository.GetPermissionMasksOfDataItemByUser: the process actions of
-- GET api/v1/wf/library/{libraryid}/solutions/{solutionid}/dataitem/{dataitemid}/process/{processid}/ProcessActions, which
-- test each for the Cancel and ManageOperation bits with DataItemManage): the item's own mask for the user
-- (DataItemAccessUsers) and the whole masks of the user's roles on the item's library (its SSID or ChildSSID).
SELECT a."Mask" FROM "DataItemAccessUsers" a WHERE a."DataitemId" = @DataItemId AND a."UserId" = @UserID
UNION
SELECT r."Mask" FROM "GetUserRoleMaskDetails" r JOIN "FrLibrary" l ON r."SSID" IN (l."SSID", l."ChildSSID")
WHERE l."id" = @LibraryID AND l."TenantId" = @TenantId AND l."TeamspaceId" = @TeamspaceId AND r."UserId" = @UserID;

-- PROCEDURE IsUserIngroup
-- Whether the user (by name) is a member of the teamspace's group of that name (017 UserRepository.IsUserIngroup: the
-- workflow engine's inRole, 030 VariablesProcessImpl, for a swimlane's single performer in conditions).
SELECT EXISTS (SELECT 1 FROM "User" u JOIN "UserGroup" ug ON ug."UserId" = u."UserId" JOIN "Group" g ON g."GroupId" = ug."GroupId"
               JOIN "UG_TeamSpace" t ON t."SSID" = g."SSID"
               WHERE u."UserName" = @UserName AND g."Name" = @GroupName AND t."TeamSpaceId" = @TeamspaceId) AS "IsUserIngroup";

-- PROCEDURE GetProcessHistoryByFileId
-- The processes run on a data item (017 ProcessQueryRepository.GetProcessHistoryByFileId: GET api/v1/wf/process/HistoryByFileId,
-- the 008 client's ProcessHistoryService): those of the tenant's teamspace on the item @FileId of the store (library)
-- @StoreId, and with @IncludeChild their child processes, as ProcessHistoryProjection reads ProcessView.
SELECT v."Id", v."FileId" AS "DataFileId", v."StoreId", v."LibraryId", v."Name", v."CreationDate", v."CompletionDate", v."Type",
  v."TaskItemTitle", v."Comments", v."Status", v."DueDate", v."SystemWorkflow", v."ParentProcessId", v."ParentAssignmentId"
FROM "ProcessView" v
WHERE v."TenantId" = @TenantId AND v."TeamspaceId" = @TeamspaceId AND (
  (v."FileId" = @FileId AND v."StoreId" = @StoreId)
  OR (@IncludeChild AND v."ParentProcessId" IN (SELECT p."Id" FROM "ProcessView" p WHERE p."FileId" = @FileId AND p."StoreId" = @StoreId)))
ORDER BY v."CreationDate" DESC;

-- PROCEDURE GetFutureAssignmentsforViewLifeCycle
-- The steps still ahead of a process in its life-cycle view (017 ProcessLifeCycleRepository.GetFutureAssignmentsforViewLifeCycle:
-- GET api/v1/wf/library/{libraryid}/solutions/{solutionid}/ProcDef/{procdefid}/process/{processid}/ProcessLifeCycleView):
-- each activity (InternalTag) that the solution's earlier processes completed (ASSIGNMENT_LifeCycle) and this one has not,
-- with its name, its mean time in seconds, and its actor: the open task's when the process has one, else the last one's
-- (the row of MAX(CompletedDate), "Last", which SQLite takes the other columns of the group from).
SELECT COALESCE(a."ID", l."AssignmentId") AS "ID", l."AssignmentName" AS "Name", l."InternalTag", a."AssignedDate", NULL AS "CompletedDate",
  0 AS "ProcessedAssignment", p."DefId" AS "ProcDefID", p."ID" AS "ProcessId", SUM(l."ProcessTime") / COUNT(*) AS "ProcessTime",
  COALESCE(a."Actor", l."Actor") AS "Actor", COALESCE(a."ActorUserId", l."ActorUserId") AS "ActorUserId", l."SolutionId", MAX(l."CompletedDate") AS "Last"
FROM "ASSIGNMENT_LifeCycle" l JOIN "WF_Process" p ON p."ID" = @ProcessId
LEFT JOIN "WF_Assignment" a ON a."ProcessId" = p."ID" AND a."InternalTag" = l."InternalTag" AND a."Status" = 1
WHERE l."SolutionId" = @SolutionId AND l."ProcessId" <> p."ID"
  AND NOT EXISTS (SELECT 1 FROM "ASSIGNMENT_LifeCycle" d WHERE d."ProcessId" = p."ID" AND d."InternalTag" = l."InternalTag")
GROUP BY l."InternalTag";

-- ==== WF ====

-- PROCEDURE ws_GetRecentActorByActivityName
-- The most recent actor of an activity of a process (017 PerformerRepository.GetRecentActorOfActivity: the runner of 021's
-- Autopost action, whose argument runnernode names the activity): the actor of the process's latest completed assignment of
-- the activity of that name in the process definition. An assignment completed in the call that runs the action is stored
-- completed only after it, so while no completed one is stored, the one still open in the store answers; no row while the
-- process has no assignment of the activity. @Error_MSG is not read.
SELECT a."Actor" FROM "WF_Assignment" a JOIN "WF_ActDef" d ON d."ProcDefID" = @ProcDefId AND d."InternalTag" = a."InternalTag"
WHERE a."ProcessId" = @ProcessId AND d."Name" = @ActivityName
ORDER BY a."CompletedDate" DESC LIMIT 1;

-- ==== UG ====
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
-- A new enabled teamspace (Type 2, a team app) of the tenant, made by @UserId: its SSID; its five libraries
-- (transaction 1, query 2, Excel 11, reference data 12, forms 10; versioned, no workflow; each with an SSID and the
-- ChildSSID of its items); its groups (the system groups CentralApplicationAdmin, SystemPostDesigner and QueryDDA,
-- which GetAppAdminsForAppByAppId and the performers look up, and the five named ones); the members of the three
-- ';'-separated user lists (admins, system post designers, query DDA users) in the three system groups; the groups'
-- roles (the system groups' roles of those names, TeamSpaceUser for the named groups on the teamspace; on the libraries
-- Owner for the admins and each named group's library role); its thirteen policies (query policies type 2, the others 1;
-- non-production on server type 0); the tenant's master mail templates of application type @UserApp; its own defaults, which
-- 027 reads and updates as rows that exist (ApplicationDefaults of ResourceType 0, Scope 1 Teamspace, KeyCategory 3: preference,
-- ClientFeatureDefaults, systemusage, authorizationfields, devproflevel), each the key's master value (ApplicationMaster: the text
-- FinxSerializer writes for a new object of the type its readers take: PreferenceModel, GetClientFeature, GetSystemUsage,
-- GetAuthorizationField, GetdevProflevel).
-- TeamSpaceRepository.CreateTeamspace, POST api/v1/ug/Teamspaces (the service reads the teamspace back by its trimmed
-- name). @WorkflowPkgPath and @ProficiencyLevel name nothing that FinxDB holds here.
INSERT INTO "UG_TeamSpace" ("TeamSpaceId", "Name", "Description", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "State", "TenantId", "SSID", "Type", "LanguageId")
VALUES (newid(), trim(@Teamspacename), COALESCE(@Teamspacedesc, ''), @UserId, datetime('now'), @UserId, datetime('now'), 0, @TenantId, newid(), 2, @LanguageId);
WITH t AS (SELECT * FROM "UG_TeamSpace" WHERE "TenantId" = @TenantId AND "Name" = trim(@Teamspacename) AND "State" = 0),
l("Name", "Description", "Type") AS (VALUES (@TransactionLibName, @TransactionLibDesc, 1), (@QueryLibName, @QueryLibDesc, 2),
  (@ExcelLibName, @ExcelLibDesc, 11), (@ReferenceDataLibName, @ReferenceDataLibDesc, 12), (@FormsLibName, @FormsLibDesc, 10))
INSERT INTO "FrLibrary" ("id", "TeamspaceId", "TenantId", "Name", "Description", "Type", "State", "Versioning", "WorkflowType", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SSID", "ChildSSID")
SELECT newid(), t."TeamSpaceId", t."TenantId", l."Name", l."Description", l."Type", 0, 1, 0, @UserId, datetime('now'), @UserId, datetime('now'), newid(), newid() FROM t, l;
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
INSERT INTO "ApplicationDefaults" ("ApplicationDefaultsId", "TenantId", "TeamspaceId", "ResourceType", "Scope", "KeyCategory", "Key", "KeyValue", "CreatedDate", "ModifiedDate")
SELECT newid(), t."TenantId", t."TeamSpaceId", 0, 1, 3, m."Key", m."Value", datetime('now'), datetime('now')
FROM "UG_TeamSpace" t JOIN "ApplicationMaster" m ON m."Key" IN ('preference', 'ClientFeatureDefaults', 'systemusage', 'authorizationfields', 'devproflevel')
WHERE t."TenantId" = @TenantId AND t."Name" = trim(@Teamspacename) AND t."State" = 0;

-- PROCEDURE CreateTenant
-- The first tenant (@TenantId, named after the administrator's Windows domain, else after the administrator) with a new
-- SSID, made at @serverDateTime: its administrator and the application-pool user (a system account), with profiles; its
-- four departments and four titles; the administration teamspace (Type 0, on the tenant's SSID, named @TenantAdminAppName)
-- with the tenant's groups SystemAdministrator (the administrator and the pool user: role TenantAdmin), EnterpriseLicenseAdmin
-- (the administrator: EnterpriseLicenseAdmin), Visitor/Auditor (Visitor/Auditor) and ReportsAdmin (TenantUser); the
-- reference-data application (a Type 2 teamspace) with its reference-data library, its system groups (the administrator in
-- CentralApplicationAdmin) and its five named groups, with their roles as CreateTeamspace gives them; the identity provider's
-- settings (IdentityConfiguration #Destination, #TenantId, #Issuer; the certificate as SigningKeys SamlCertKey); the links
-- (ApplicationDefaults ManageLinks and AdminManageLinks of the Foundation, tenant scope); the master mail templates of
-- application type 0 in the administration teamspace and of type 1 in the application; each teamspace's own defaults, as
-- CreateTeamspace makes them. TenantRepository.CreateTenantAsync, POST api/v1/ug/Tenant/ (after CreateDefaultMasterMailTemplates).
-- @TenantCreatedBy is the Windows identity of the call.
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
INSERT INTO "FrLibrary" ("id", "TeamspaceId", "TenantId", "Name", "Description", "Type", "State", "Versioning", "WorkflowType", "CreatedBy", "CreatedDate", "ModifiedBy", "ModifiedDate", "SSID", "ChildSSID")
SELECT newid(), "TeamSpaceId", "TenantId", @ReferenceDataLibName, @ReferenceDataLibDesc, 12, 0, 1, 0, "CreatedBy", @serverDateTime, "CreatedBy", @serverDateTime, newid(), newid()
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
  ('Visitor/Auditor', 'Visitor/Auditor', 0), ('ReportsAdmin', 'TenantUser', 0), ('CentralApplicationAdmin', 'CentralApplicationAdmin', 0),
  ('SystemPostDesigner', 'SystemPostDesigner', 0), ('QueryDDA', 'QueryDDA', 0), (@DeveloperGrpName, 'TeamSpaceUser', 0), (@ReviewerGrpName, 'TeamSpaceUser', 0),
  (@RunnerGrpName, 'TeamSpaceUser', 0), (@DataReviewerGrpName, 'TeamSpaceUser', 0), (@SolutionAuthorGrpName, 'TeamSpaceUser', 0),
  ('CentralApplicationAdmin', 'Owner', 1), ('SystemAdministrator', 'Owner', 1), ('Visitor/Auditor', 'Visitor/Auditor', 1), (@DeveloperGrpName, 'Designer', 1),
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
INSERT INTO "ApplicationDefaults" ("ApplicationDefaultsId", "TenantId", "TeamspaceId", "ResourceType", "Scope", "KeyCategory", "Key", "KeyValue", "CreatedDate", "ModifiedDate")
SELECT newid(), t."TenantId", t."TeamSpaceId", 0, 1, 3, m."Key", m."Value", @serverDateTime, @serverDateTime
FROM "UG_TeamSpace" t JOIN "ApplicationMaster" m ON m."Key" IN ('preference', 'ClientFeatureDefaults', 'systemusage', 'authorizationfields', 'devproflevel')
WHERE t."TenantId" = @TenantId;

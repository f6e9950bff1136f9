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

-- ==== WF (issue 32) ====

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

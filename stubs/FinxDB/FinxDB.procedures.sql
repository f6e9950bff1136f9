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

-- Main platform database: the functions the Postgre repositories call (051 PostgreRepositories),
-- in their plainest working form. Run on every start by MainSqlDbManagerPostgre.EnsureDbUpToDate
-- after the baseline, so every statement may run again. The repositories call them positionally
-- (SELECT "Name"(@p1, @p2, ...) in the order of the parameter object's properties).

-- Projects (ProjectRepositoryPostgre)
CREATE OR REPLACE FUNCTION "InsertProject"(p_Id uuid, p_CustomerId uuid, p_Domain text, p_CreatedOn timestamptz, p_CreatedBy uuid,
    p_IsArchived boolean, p_HasFullDomainStats boolean, p_IncompleteConnections boolean, p_Data text)
RETURNS void AS $$
    INSERT INTO "Projects" ("Id", "CustomerId", "Domain", "CreatedOn", "CreatedBy", "IsArchived", "HasFullDomainStats", "IncompleteConnections", "Data")
    VALUES (p_Id, p_CustomerId, p_Domain, COALESCE(p_CreatedOn, now()), p_CreatedBy, p_IsArchived, p_HasFullDomainStats, p_IncompleteConnections, p_Data);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetProjects"(p_Id uuid)
RETURNS SETOF "Projects" AS $$
    SELECT * FROM "Projects" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- A null argument does not filter.
CREATE OR REPLACE FUNCTION "GetProjects"(p_ProjectID uuid, p_CustomerID uuid)
RETURNS SETOF "Projects" AS $$
    SELECT * FROM "Projects"
    WHERE (p_ProjectID IS NULL OR "Id" = p_ProjectID) AND (p_CustomerID IS NULL OR "CustomerId" = p_CustomerID)
    ORDER BY "CreatedOn";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetProjects"()
RETURNS SETOF "Projects" AS $$
    SELECT * FROM "Projects" ORDER BY "CreatedOn";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateProject"(p_Id uuid, p_CustomerID uuid, p_Domain text, p_IsArchived boolean, p_MarkedForDeletion boolean,
    p_IncompleteConnections boolean, p_StoreHistoryInSqlite boolean)
RETURNS void AS $$
    UPDATE "Projects" SET "CustomerId" = p_CustomerID, "Domain" = p_Domain, "IsArchived" = p_IsArchived, "MarkedForDeletion" = p_MarkedForDeletion,
        "IncompleteConnections" = p_IncompleteConnections, "StoreHistoryInSqlite" = p_StoreHistoryInSqlite
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteProject"(p_Id uuid)
RETURNS void AS $$
    DELETE FROM "Projects" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- Platform and project connections (PlatformConnectionRepositoryPostgre, ProjectConnectionRepositoryPostgre)
CREATE OR REPLACE FUNCTION "GetPlatformConnectionsByCustomerId"(p_CustomerId uuid)
RETURNS SETOF "PlatformConnections" AS $$
    SELECT * FROM "PlatformConnections" WHERE "CustomerId" = p_CustomerId ORDER BY "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetPlatformConnections"(p_Id integer)
RETURNS SETOF "PlatformConnections" AS $$
    SELECT * FROM "PlatformConnections" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetPlatformConnections"()
RETURNS SETOF "PlatformConnections" AS $$
    SELECT * FROM "PlatformConnections" ORDER BY "Id";
$$ LANGUAGE sql;

-- The domain of the project's destination connection (the first one when there are several).
CREATE OR REPLACE FUNCTION "GetProjectDomainName"(p_ProjectId uuid)
RETURNS text AS $$
    SELECT pc."Domain" FROM "ProjectConnections" c
    JOIN "PlatformConnections" pc ON pc."Id" = c."DestinationConnectionId"
    WHERE c."ProjectId" = p_ProjectId
    ORDER BY c."Id" LIMIT 1;
$$ LANGUAGE sql;

-- Configurations (ConfigurationRepositoryPostgre)
CREATE OR REPLACE FUNCTION "InsertConfiguration"(p_Id uuid, p_ProjectId uuid, p_Name text, p_Description text, p_CreatedDate timestamptz, p_CreatedBy uuid,
    p_Configuration text, p_UpdateDate timestamptz, p_UpdatedBy uuid, p_ParentId uuid, p_SourceConnectionId integer, p_DestinationConnectionId integer,
    p_MigrationPhase smallint, p_MigrationItemsBatchType smallint, p_Status text, p_Tags text, p_IsDomainEnvScan boolean, p_UpgradeState integer DEFAULT 0)
RETURNS uuid AS $$
    INSERT INTO "Configurations" ("Id", "ProjectId", "Name", "Description", "CreatedOn", "CreatedBy", "Configuration", "ChangedOn", "ChangedBy",
        "ParentId", "SourceConnectionId", "DestinationConnectionId", "MigrationPhase", "MigrationItemsBatchType", "Status", "Tags", "IsDomainEnvScan", "UpgradeState")
    VALUES (p_Id, p_ProjectId, p_Name, p_Description, p_CreatedDate, p_CreatedBy, p_Configuration, p_UpdateDate, p_UpdatedBy,
        p_ParentId, p_SourceConnectionId, p_DestinationConnectionId, p_MigrationPhase, p_MigrationItemsBatchType, p_Status, p_Tags, COALESCE(p_IsDomainEnvScan, false), COALESCE(p_UpgradeState, 0))
    RETURNING "Id";
$$ LANGUAGE sql;

-- A null argument does not filter; deleted configurations are not returned.
CREATE OR REPLACE FUNCTION "GetConfigurations"(p_id uuid, p_projectId uuid, p_customerId uuid, p_isDomainEnvScan boolean)
RETURNS SETOF "Configurations" AS $$
    SELECT c.* FROM "Configurations" c
    JOIN "Projects" p ON p."Id" = c."ProjectId"
    WHERE NOT c."IsDeleted"
      AND (p_id IS NULL OR c."Id" = p_id)
      AND (p_projectId IS NULL OR c."ProjectId" = p_projectId)
      AND (p_customerId IS NULL OR p."CustomerId" = p_customerId)
      AND (p_isDomainEnvScan IS NULL OR c."IsDomainEnvScan" = p_isDomainEnvScan)
    ORDER BY c."CreatedOn";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateConfiguration"(p_Id uuid, p_ProjectId uuid, p_ParentId uuid, p_Name text, p_Description text, p_UpdateDate timestamptz,
    p_UpdatedBy uuid, p_Configuration text, p_Status text, p_Tags text, p_MigrationPhase smallint)
RETURNS void AS $$
    UPDATE "Configurations" SET "ProjectId" = p_ProjectId, "ParentId" = p_ParentId, "Name" = p_Name, "Description" = p_Description,
        "ChangedOn" = p_UpdateDate, "ChangedBy" = p_UpdatedBy, "Configuration" = p_Configuration, "Status" = p_Status, "Tags" = p_Tags,
        "MigrationPhase" = p_MigrationPhase
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- The stored configuration text alone (the primary's start writes it back encrypted).
CREATE OR REPLACE FUNCTION "UpdateConfigurationData"(p_Id uuid, p_UpdateDate timestamptz, p_UpdatedBy uuid, p_Configuration text)
RETURNS SETOF "Configurations" AS $$
    UPDATE "Configurations" SET "Configuration" = p_Configuration, "ChangedOn" = p_UpdateDate, "ChangedBy" = p_UpdatedBy
    WHERE "Id" = p_Id
    RETURNING *;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetShortConfigurationInfo"(p_configurationId uuid)
RETURNS TABLE ("Name" text, "CustomerId" uuid, "ProjectId" uuid, "ConfigurationId" uuid, "IsProjectArchived" boolean,
    "SourceConnectionId" integer, "DestinationConnectionId" integer, "DomainScanEnvironment" boolean) AS $$
    SELECT c."Name", p."CustomerId", c."ProjectId", c."Id", p."IsArchived", c."SourceConnectionId", c."DestinationConnectionId", c."IsDomainEnvScan"
    FROM "Configurations" c JOIN "Projects" p ON p."Id" = c."ProjectId"
    WHERE c."Id" = p_configurationId;
$$ LANGUAGE sql;

-- The configuration, its child batches and their migration items (cascade).
CREATE OR REPLACE FUNCTION "DeleteConfigurationWithAllRelatedData"(p_Id uuid)
RETURNS void AS $$
    DELETE FROM "Configurations" WHERE "Id" = p_Id OR "ParentId" = p_Id;
$$ LANGUAGE sql;

-- Migration items (MigrationItemRepositoryPostgre); the audit pair ChangedBy/ChangeTime comes last.
CREATE OR REPLACE FUNCTION "InsertConfigurationMigrationItem"(p_IdField text, p_ConfigId uuid, p_ExportName text, p_ImportName text, p_Name text, p_Desc text,
    p_Password text, p_DocumentsPath text, p_ArchivePath text, p_Mail boolean, p_Contacts boolean, p_Tasks boolean, p_Drive boolean, p_Calendar boolean,
    p_Sites boolean, p_ExportType integer, p_ImportType integer, p_Migrate boolean, p_Priority boolean, p_Notes boolean, p_UserId uuid, p_UpdateTs timestamptz,
    p_ObjectRef text, p_ImportObjectRef text, p_Channels boolean, p_DestinationPath text, p_LinksParser boolean, p_ChangedBy uuid, p_ChangeTime timestamptz)
RETURNS integer AS $$
    INSERT INTO "ConfigurationMigrationItems" ("IdField", "ConfigurationId", "ExportName", "ImportName", "Name", "Description", "Password", "DocumentsPath",
        "ArchivePath", "Mail", "Contacts", "Tasks", "Drive", "Calendar", "Sites", "ExportType", "ImportType", "Migrate", "Priority", "Notes",
        "ObjectRef", "ImportObjectRef", "Channels", "DocumentsDestinationPath", "LinksParser", "ChangedBy", "ChangeTime")
    VALUES (p_IdField, p_ConfigId, p_ExportName, p_ImportName, p_Name, p_Desc, COALESCE(p_Password, ''), p_DocumentsPath,
        p_ArchivePath, p_Mail, p_Contacts, p_Tasks, p_Drive, p_Calendar, p_Sites, p_ExportType, p_ImportType, p_Migrate, p_Priority, p_Notes,
        p_ObjectRef, p_ImportObjectRef, p_Channels, p_DestinationPath, p_LinksParser, COALESCE(p_ChangedBy, p_UserId), COALESCE(p_ChangeTime, p_UpdateTs))
    RETURNING "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateConfigurationMigrationItem"(p_IdFiled text, p_ConfigId uuid, p_ExportName text, p_ImportName text, p_Name text, p_Desc text,
    p_Password text, p_DocumentsPath text, p_ArchivePath text, p_Mail boolean, p_Contacts boolean, p_Tasks boolean, p_Drive boolean, p_Calendar boolean,
    p_Sites boolean, p_ExportType integer, p_ImportType integer, p_Migrate boolean, p_Priority boolean, p_Notes boolean, p_UserId uuid, p_UpdateTs timestamptz,
    p_ObjectRef text, p_ImportObjectRef text, p_Channels boolean, p_DestinationPath text, p_LinksParser boolean, p_Id integer, p_ChangedBy uuid, p_ChangeTime timestamptz)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" SET "IdField" = p_IdFiled, "ConfigurationId" = p_ConfigId, "ExportName" = p_ExportName, "ImportName" = p_ImportName,
        "Name" = p_Name, "Description" = p_Desc, "Password" = COALESCE(p_Password, ''), "DocumentsPath" = p_DocumentsPath, "ArchivePath" = p_ArchivePath,
        "Mail" = p_Mail, "Contacts" = p_Contacts, "Tasks" = p_Tasks, "Drive" = p_Drive, "Calendar" = p_Calendar, "Sites" = p_Sites,
        "ExportType" = p_ExportType, "ImportType" = p_ImportType, "Migrate" = p_Migrate, "Priority" = p_Priority, "Notes" = p_Notes,
        "ObjectRef" = p_ObjectRef, "ImportObjectRef" = p_ImportObjectRef, "Channels" = p_Channels, "DocumentsDestinationPath" = p_DestinationPath,
        "LinksParser" = p_LinksParser, "ChangedBy" = COALESCE(p_ChangedBy, p_UserId), "ChangeTime" = COALESCE(p_ChangeTime, p_UpdateTs)
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetConfigurationMigrationItemById"(p_Id integer)
RETURNS SETOF "ConfigurationMigrationItems" AS $$
    SELECT * FROM "ConfigurationMigrationItems" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteConfigurationMigrationItem"(p_Id integer)
RETURNS void AS $$
    DELETE FROM "ConfigurationMigrationItems" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteConfigurationMigrationItem"(p_Id integer, p_ChangedBy uuid, p_ChangeTime timestamptz)
RETURNS void AS $$
    DELETE FROM "ConfigurationMigrationItems" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- Master state (MasterStateRepositoryPostgre): the machine is the part of the id after the state
-- name ("<state>_<machine>"); an update of a missing row inserts it.
CREATE OR REPLACE FUNCTION "GetMasterStates"(p_MachineName text)
RETURNS SETOF "MasterStates" AS $$
    SELECT * FROM "MasterStates" WHERE "MachineName" = p_MachineName;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateMasterState"(p_Id text, p_Data text)
RETURNS void AS $$
    INSERT INTO "MasterStates" ("Id", "MachineName", "Data")
    VALUES (p_Id, substr(p_Id, strpos(p_Id, '_') + 1), p_Data)
    ON CONFLICT ("Id") DO UPDATE SET "Data" = excluded."Data";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteMasterStates"(p_MachineName text)
RETURNS void AS $$
    DELETE FROM "MasterStates" WHERE "MachineName" = p_MachineName;
$$ LANGUAGE sql;

-- Migration service start (M1).
-- The primary service registry: one row, the machine that holds the primary role and its last
-- heartbeat (MasterRegistryRepositoryPostgre, PrimaryServiceGuard).
CREATE TABLE IF NOT EXISTS "MasterRegistry" (
    "Id" integer PRIMARY KEY DEFAULT 1 CHECK ("Id" = 1),
    "MasterEndpoint" text NULL,
    "Timestamp" timestamptz NOT NULL,
    "HostName" text NULL,
    "PrimaryServiceUrl" text NULL
);

CREATE OR REPLACE FUNCTION "GetMasterRegistry"()
RETURNS TABLE ("MasterEndpoint" text, "Timestamp" timestamptz, "HostName" text, "PrimaryServiceUrl" text) AS $$
    SELECT r."MasterEndpoint", r."Timestamp", r."HostName", r."PrimaryServiceUrl" FROM "MasterRegistry" r WHERE r."Id" = 1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "InsertOrUpdateMasterRegistry"(p_MasterEndpoint text, p_TimeStamp timestamptz, p_HostName text, p_PrimaryServiceUrl text)
RETURNS void AS $$
    INSERT INTO "MasterRegistry" ("Id", "MasterEndpoint", "Timestamp", "HostName", "PrimaryServiceUrl")
    VALUES (1, p_MasterEndpoint, p_TimeStamp, p_HostName, p_PrimaryServiceUrl)
    ON CONFLICT ("Id") DO UPDATE SET "MasterEndpoint" = excluded."MasterEndpoint", "Timestamp" = excluded."Timestamp",
        "HostName" = excluded."HostName", "PrimaryServiceUrl" = excluded."PrimaryServiceUrl";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateMasterRegistry"(p_MasterEndpoint text, p_TimeStamp timestamptz, p_HostName text, p_PrimaryServiceUrl text)
RETURNS void AS $$
    UPDATE "MasterRegistry" SET "MasterEndpoint" = p_MasterEndpoint, "Timestamp" = p_TimeStamp,
        "HostName" = p_HostName, "PrimaryServiceUrl" = p_PrimaryServiceUrl WHERE "Id" = 1;
$$ LANGUAGE sql;

-- Settings of the primary and the secondaries (ServiceSettingsRepositoryPostgre): one row per type
-- and machine; a null type or machine in the reads matches every row.
CREATE TABLE IF NOT EXISTS "ServiceSettings" (
    "Id" serial PRIMARY KEY,
    "ServiceSettingType" smallint NOT NULL,
    "MachineName" text NOT NULL DEFAULT '',
    "Settings" text NULL,
    "CreatedAt" timestamptz NOT NULL,
    "UpdatedAt" timestamptz NOT NULL,
    UNIQUE ("ServiceSettingType", "MachineName")
);

CREATE OR REPLACE FUNCTION "GetServiceSettings"(p_ServiceSettingsType smallint, p_MachineName text)
RETURNS SETOF "ServiceSettings" AS $$
    SELECT * FROM "ServiceSettings"
    WHERE (p_ServiceSettingsType IS NULL OR "ServiceSettingType" = p_ServiceSettingsType)
      AND (p_MachineName IS NULL OR "MachineName" = p_MachineName)
    ORDER BY "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "InsertOrUpdateServiceSettings"(p_ServiceSettingsType smallint, p_MachineName text, p_Data text, p_UpdatedOn timestamptz)
RETURNS void AS $$
    INSERT INTO "ServiceSettings" ("ServiceSettingType", "MachineName", "Settings", "CreatedAt", "UpdatedAt")
    VALUES (p_ServiceSettingsType, coalesce(p_MachineName, ''), p_Data, p_UpdatedOn, p_UpdatedOn)
    ON CONFLICT ("ServiceSettingType", "MachineName") DO UPDATE SET "Settings" = excluded."Settings", "UpdatedAt" = excluded."UpdatedAt";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteServiceSettings"(p_ServiceSettingsType smallint, p_MachineName text)
RETURNS void AS $$
    DELETE FROM "ServiceSettings"
    WHERE (p_ServiceSettingsType IS NULL OR "ServiceSettingType" = p_ServiceSettingsType) AND "MachineName" = coalesce(p_MachineName, '');
$$ LANGUAGE sql;

-- Running migration processes that the primary keeps between its steps
-- (MigrationProcessInternalRepositoryPostgre); the primary's start clears what a stopped primary
-- left behind.
CREATE TABLE IF NOT EXISTS "MigrationProcessInternal" (
    "Id" text PRIMARY KEY,
    "MigrationData" text NULL,
    "MigrationStartDate" timestamptz NULL
);

CREATE OR REPLACE FUNCTION "InsertMigrationProcessInternal"(p_Id text, p_MigrationData text)
RETURNS void AS $$
    INSERT INTO "MigrationProcessInternal" ("Id", "MigrationData") VALUES (p_Id, p_MigrationData)
    ON CONFLICT ("Id") DO UPDATE SET "MigrationData" = excluded."MigrationData";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetMigrationProcessInternal"(p_Id text)
RETURNS SETOF "MigrationProcessInternal" AS $$
    SELECT * FROM "MigrationProcessInternal" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteMigrationProcessInternal"(p_Id text)
RETURNS void AS $$
    DELETE FROM "MigrationProcessInternal" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "CleanupMigrationProcessInternal"()
RETURNS void AS $$
    DELETE FROM "MigrationProcessInternal";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateMigrationProcessInternalMigrationStartDate"(p_Id text, p_MigrationStartDate timestamptz)
RETURNS void AS $$
    UPDATE "MigrationProcessInternal" SET "MigrationStartDate" = p_MigrationStartDate WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- Office co-existence runs (OfficeCoExistenceRepositoryPostgre): the primary's start marks the runs a
-- stopped primary left queueing, preparing, in progress or cancelling (10-40) as failed (70).
CREATE TABLE IF NOT EXISTS "OfficeCoExistence" (
    "Id" text PRIMARY KEY,
    "SourceDomain" text NULL,
    "DestinationDomain" text NULL,
    "Status" smallint NOT NULL DEFAULT 0,
    "CompletedOn" timestamptz NULL
);

CREATE OR REPLACE FUNCTION "OfficeCoExistence_ResetRunningStatuses"()
RETURNS void AS $$
    UPDATE "OfficeCoExistence" SET "Status" = 70 WHERE "Status" BETWEEN 10 AND 40;
$$ LANGUAGE sql;

-- Readiness scans (MigrationReadinessRepositoryPostgre): the primary's start marks the scans a
-- stopped primary left cancelling, pending, in progress or collecting (30, 60, 70, 82) as failed (50).
CREATE TABLE IF NOT EXISTS "MigrationReadiness" (
    "ConfigurationId" uuid PRIMARY KEY,
    "ImportDomain" text NULL,
    "CompletedDate" timestamptz NULL,
    "Warnings" integer NOT NULL DEFAULT 0,
    "ResultsPath" text NULL,
    "Status" smallint NOT NULL DEFAULT 0,
    "ConfigurationChangedOn" timestamptz NULL
);

CREATE OR REPLACE FUNCTION "MigrationReadiness_ResetRunningStatuses"()
RETURNS void AS $$
    UPDATE "MigrationReadiness" SET "Status" = 50 WHERE "Status" IN (30, 60, 70, 82);
$$ LANGUAGE sql;

-- Scheduled migrations (MigrationSchedulingRepositoryPostgre): one schedule per configuration; the
-- reads filter by customer, project or configuration, a null filter matching all.
CREATE TABLE IF NOT EXISTS "MigrationScheduling" (
    "ConfigurationId" uuid PRIMARY KEY REFERENCES "Configurations" ("Id") ON DELETE CASCADE,
    "ScheduleType" smallint NOT NULL,
    "Data" text NULL
);

CREATE OR REPLACE FUNCTION "MigrationScheduling_Get"(p_CustomerId uuid, p_ProjectId uuid, p_ConfigurationId uuid)
RETURNS TABLE ("ConfigurationId" uuid, "ScheduleType" smallint, "Data" text) AS $$
    SELECT s."ConfigurationId", s."ScheduleType", s."Data"
    FROM "MigrationScheduling" s
    JOIN "Configurations" c ON c."Id" = s."ConfigurationId"
    JOIN "Projects" p ON p."Id" = c."ProjectId"
    WHERE (p_CustomerId IS NULL OR p."CustomerId" = p_CustomerId)
      AND (p_ProjectId IS NULL OR c."ProjectId" = p_ProjectId)
      AND (p_ConfigurationId IS NULL OR s."ConfigurationId" = p_ConfigurationId);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MigrationScheduling_Insert"(p_ConfigurationId uuid, p_ScheduleType smallint, p_Data text)
RETURNS void AS $$
    INSERT INTO "MigrationScheduling" ("ConfigurationId", "ScheduleType", "Data") VALUES (p_ConfigurationId, p_ScheduleType, p_Data)
    ON CONFLICT ("ConfigurationId") DO UPDATE SET "ScheduleType" = excluded."ScheduleType", "Data" = excluded."Data";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MigrationScheduling_Delete"(p_ConfigurationId uuid)
RETURNS void AS $$
    DELETE FROM "MigrationScheduling" WHERE "ConfigurationId" = p_ConfigurationId;
$$ LANGUAGE sql;

-- Google Vault locks (VaultSemaphorePostgreSqlHelper): one row per held lock; the primary's start
-- empties the table.
CREATE TABLE IF NOT EXISTS vault_semaphore (
    lock_name text PRIMARY KEY,
    acquired_on timestamptz NOT NULL DEFAULT (now())
);

-- Notifications (NotificationRepositoryPostgre): the primary's start deletes the per-service kinds,
-- passed as an "Array" of MetaType values.
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'Array') THEN
        CREATE TYPE "Array" AS ("Id" integer);
    END IF;
    -- Migration items as one array (MigrationItemPostgre; Npgsql maps Id by its default name "id").
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'MigrationItems') THEN
        CREATE TYPE "MigrationItems" AS ("id" integer, "IdField" text, "ConfigurationId" uuid, "Migrate" boolean, "ExportName" text, "Name" text,
            "Description" text, "ImportName" text, "Priority" boolean, "Password" text, "DocumentsPath" text, "DocumentsDestinationPath" text,
            "ArchivePath" text, "Mail" boolean, "Contacts" boolean, "Tasks" boolean, "Drive" boolean, "Channels" boolean, "Calendar" boolean,
            "Sites" boolean, "Notes" boolean, "ObjectRef" text, "ImportObjectRef" text, "LinksParser" boolean, "ExportType" integer, "ImportType" integer);
    END IF;
END $$;

CREATE TABLE IF NOT EXISTS "Notifications" (
    "Id" bigserial PRIMARY KEY,
    "CustomerId" uuid NULL,
    "UserId" uuid NULL,
    "UserName" text NULL,
    "Level" smallint NOT NULL DEFAULT 0,
    "Type" smallint NOT NULL DEFAULT 0,
    "MetaType" integer NOT NULL DEFAULT 0,
    "Title" text NULL,
    "Message" text NULL,
    "Date" timestamptz NOT NULL DEFAULT (now()),
    "ExpirationDate" timestamptz NULL,
    "ConfigurationId" uuid NULL,
    "ProjectId" uuid NULL,
    "Count" bigint NOT NULL DEFAULT 1,
    "Data" text NULL
);

CREATE OR REPLACE FUNCTION "DeleteNotificationByPredicate"(p_MetaTypes "Array"[])
RETURNS void AS $$
    DELETE FROM "Notifications" WHERE "MetaType" IN (SELECT m."Id" FROM unnest(p_MetaTypes) m);
$$ LANGUAGE sql;

-- Saving and deleting a platform connection (PlatformConnectionRepositoryPostgre Insert, Update,
-- Delete; the portal's connection pages save through them). Insert returns the new id.
CREATE OR REPLACE FUNCTION "InsertPlatformConnection"(p_CustomerId uuid, p_Platform integer, p_Domain text, p_Name text,
    p_ConnectionType integer, p_Settings text, p_TestStatus integer, p_MigratedFromVersion text, p_Tags text, p_CreatedOn timestamptz)
RETURNS integer AS $$
    INSERT INTO "PlatformConnections" ("CustomerId", "Platform", "Domain", "Name", "ConnectionType", "Settings", "TestStatus", "MigratedFromVersion", "Tags", "CreatedOn")
    VALUES (p_CustomerId, p_Platform, p_Domain, p_Name, p_ConnectionType, p_Settings, p_TestStatus, p_MigratedFromVersion, p_Tags, COALESCE(p_CreatedOn, now()))
    RETURNING "Id";
$$ LANGUAGE sql;

-- The same with ForceUniqueName (InsertWithUniqueName): a name the customer already has gets " (2)", " (3)"...
CREATE OR REPLACE FUNCTION "InsertPlatformConnection"(p_CustomerId uuid, p_Platform integer, p_Domain text, p_Name text,
    p_ConnectionType integer, p_Settings text, p_TestStatus integer, p_MigratedFromVersion text, p_Tags text, p_CreatedOn timestamptz,
    p_ForceUniqueName boolean)
RETURNS integer AS $$
DECLARE
    v_Name text := p_Name;
    v_Number integer := 1;
BEGIN
    WHILE p_ForceUniqueName AND EXISTS (SELECT 1 FROM "PlatformConnections" WHERE "CustomerId" = p_CustomerId AND "Name" = v_Name) LOOP
        v_Number := v_Number + 1;
        v_Name := p_Name || ' (' || v_Number || ')';
    END LOOP;
    RETURN "InsertPlatformConnection"(p_CustomerId, p_Platform, p_Domain, v_Name, p_ConnectionType, p_Settings, p_TestStatus,
        p_MigratedFromVersion, p_Tags, p_CreatedOn);
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION "UpdatePlatformConnection"(p_Id integer, p_CustomerId uuid, p_Platform integer, p_Domain text, p_Name text,
    p_ConnectionType integer, p_Settings text, p_TestStatus integer, p_MigratedFromVersion text, p_Tags text, p_CreatedOn timestamptz)
RETURNS void AS $$
    UPDATE "PlatformConnections" SET "CustomerId" = p_CustomerId, "Platform" = p_Platform, "Domain" = p_Domain, "Name" = p_Name,
        "ConnectionType" = p_ConnectionType, "Settings" = p_Settings, "TestStatus" = p_TestStatus,
        "MigratedFromVersion" = p_MigratedFromVersion, "Tags" = p_Tags, "CreatedOn" = COALESCE(p_CreatedOn, "CreatedOn")
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeletePlatformConnection"(p_Id integer)
RETURNS void AS $$
    DELETE FROM "PlatformConnections" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- How many projects use a platform connection, as source or destination
-- (PlatformConnectionRepositoryPostgre.GetNumberOfConnectedProjectsByConnectionId).
CREATE OR REPLACE FUNCTION "GetNumberOfConnectedProjectsByConnectionId"(p_ConnectionId integer)
RETURNS integer AS $$
    SELECT COUNT(DISTINCT "ProjectId")::integer FROM "ProjectConnections"
    WHERE "SourceConnectionId" = p_ConnectionId OR "DestinationConnectionId" = p_ConnectionId;
$$ LANGUAGE sql;

-- The projects of a customer with their source and destination connections, one row per
-- project connection (a project without any gives one row without connections); incomplete and
-- archived filter when given (ProjectConnectionRepositoryPostgre.GetProjectConnectionSummaries).
CREATE OR REPLACE FUNCTION "GetProjectConnectionSummaryList"(p_CustomerId uuid, p_IsIncomplete boolean, p_IsArchived boolean)
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "CustomerId" uuid, "ProjectName" text, "CreatedOn" timestamptz, "IsArchived" boolean,
    "IncompleteConnections" boolean, "Data" text,
    "SourceConnectionId" integer, "SourceConnectionName" text, "SourceConnectionDomain" text, "SourceConnectionPlatformId" integer, "SourceTestStatus" integer,
    "DestinationConnectionId" integer, "DestinationConnectionName" text, "DestinationConnectionDomain" text, "DestinationConnectionPlatformId" integer, "DestinationTestStatus" integer) AS $$
    SELECT c."Id", p."Id", p."CustomerId", COALESCE(p."Name", p."Domain", ''), p."CreatedOn", p."IsArchived",
        p."IncompleteConnections", p."Data",
        c."SourceConnectionId", s."Name", s."Domain", s."Platform", s."TestStatus",
        c."DestinationConnectionId", d."Name", d."Domain", d."Platform", d."TestStatus"
    FROM "Projects" p
    LEFT JOIN "ProjectConnections" c ON c."ProjectId" = p."Id"
    LEFT JOIN "PlatformConnections" s ON s."Id" = c."SourceConnectionId"
    LEFT JOIN "PlatformConnections" d ON d."Id" = c."DestinationConnectionId"
    WHERE p."CustomerId" = p_CustomerId AND NOT p."MarkedForDeletion"
      AND (p_IsIncomplete IS NULL OR p."IncompleteConnections" = p_IsIncomplete)
      AND (p_IsArchived IS NULL OR p."IsArchived" = p_IsArchived)
    ORDER BY p."Id", c."Id";
$$ LANGUAGE sql;

-- The kind of items a batch configuration holds (null: any kind).
CREATE OR REPLACE FUNCTION "GetConfigurationBatchType"(p_ConfigurationId uuid)
RETURNS integer AS $$
    SELECT "MigrationItemsBatchType"::integer FROM "Configurations" WHERE "Id" = p_ConfigurationId;
$$ LANGUAGE sql;

-- The configuration's items become the given ones (MigrationItemRepositoryPostgre.SetMigrationItemsForConfiguration):
-- stored items the array no longer names are removed, named ones (by Id) updated, the rest (Id 0) inserted.
CREATE OR REPLACE FUNCTION "MigrationItem_Update"(p_ConfigurationId uuid, p_MigrationItems "MigrationItems"[], p_UpdateTs timestamptz,
    p_UserId uuid, p_SkipUpdateConfigurationFields boolean)
RETURNS void AS $$
    DELETE FROM "ConfigurationMigrationItems" m WHERE m."ConfigurationId" = p_ConfigurationId
        AND m."Id" NOT IN (SELECT COALESCE(i."id", 0) FROM unnest(p_MigrationItems) i);
    UPDATE "ConfigurationMigrationItems" m SET "IdField" = i."IdField", "Migrate" = i."Migrate", "ExportName" = i."ExportName", "Name" = i."Name",
        "Description" = i."Description", "ImportName" = i."ImportName", "Priority" = i."Priority", "Password" = COALESCE(i."Password", ''),
        "DocumentsPath" = i."DocumentsPath", "DocumentsDestinationPath" = i."DocumentsDestinationPath", "ArchivePath" = i."ArchivePath",
        "Mail" = i."Mail", "Contacts" = i."Contacts", "Tasks" = i."Tasks", "Drive" = i."Drive", "Channels" = i."Channels", "Calendar" = i."Calendar",
        "Sites" = i."Sites", "Notes" = i."Notes", "ObjectRef" = i."ObjectRef", "ImportObjectRef" = i."ImportObjectRef", "LinksParser" = i."LinksParser",
        "ExportType" = i."ExportType", "ImportType" = i."ImportType", "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    FROM unnest(p_MigrationItems) i
    WHERE m."ConfigurationId" = p_ConfigurationId AND m."Id" = i."id";
    INSERT INTO "ConfigurationMigrationItems" ("IdField", "ConfigurationId", "Migrate", "ExportName", "Name", "Description", "ImportName", "Priority",
        "Password", "DocumentsPath", "DocumentsDestinationPath", "ArchivePath", "Mail", "Contacts", "Tasks", "Drive", "Channels", "Calendar", "Sites",
        "Notes", "ObjectRef", "ImportObjectRef", "LinksParser", "ExportType", "ImportType", "ChangedBy", "ChangeTime")
    SELECT i."IdField", p_ConfigurationId, i."Migrate", i."ExportName", i."Name", i."Description", i."ImportName", i."Priority",
        COALESCE(i."Password", ''), i."DocumentsPath", i."DocumentsDestinationPath", i."ArchivePath", i."Mail", i."Contacts", i."Tasks", i."Drive",
        i."Channels", i."Calendar", i."Sites", i."Notes", i."ObjectRef", i."ImportObjectRef", i."LinksParser", i."ExportType", i."ImportType", p_UserId, p_UpdateTs
    FROM unnest(p_MigrationItems) i
    WHERE COALESCE(i."id", 0) = 0;
    UPDATE "Configurations" SET "ChangedOn" = p_UpdateTs, "ChangedBy" = p_UserId
    WHERE "Id" = p_ConfigurationId AND NOT COALESCE(p_SkipUpdateConfigurationFields, false);
$$ LANGUAGE sql;

-- Files stored with a configuration (ConfigurationFileRepositoryPostgre; ConfigurationFilesManager.SynchronizeProjectFiles).
CREATE TABLE IF NOT EXISTS "ConfigurationFiles" (
    "Id" serial PRIMARY KEY,
    "ConfigurationId" uuid NOT NULL REFERENCES "Configurations" ("Id") ON DELETE CASCADE,
    "Name" text NOT NULL,
    "Data" bytea NULL
);

-- A null argument does not filter.
CREATE OR REPLACE FUNCTION "GetConfigurationFiles"(p_Id integer, p_ConfigurationId uuid)
RETURNS SETOF "ConfigurationFiles" AS $$
    SELECT * FROM "ConfigurationFiles"
    WHERE (p_Id IS NULL OR "Id" = p_Id) AND (p_ConfigurationId IS NULL OR "ConfigurationId" = p_ConfigurationId)
    ORDER BY "Id";
$$ LANGUAGE sql;

-- A new notification (NotificationRepositoryPostgre.InsertNotification), returned with its id.
CREATE OR REPLACE FUNCTION "InsertNotification"(p_CustomerId uuid, p_UserId uuid, p_Level smallint, p_Type smallint, p_Title text, p_Message text,
    p_Date timestamptz, p_ExpirationDate timestamptz, p_ConfigurationId uuid, p_ProjectId uuid, p_MetaType smallint, p_Count bigint, p_Data text)
RETURNS SETOF "Notifications" AS $$
    INSERT INTO "Notifications" ("CustomerId", "UserId", "Level", "Type", "Title", "Message", "Date", "ExpirationDate", "ConfigurationId", "ProjectId",
        "MetaType", "Count", "Data")
    VALUES (p_CustomerId, p_UserId, p_Level, p_Type, p_Title, p_Message, COALESCE(p_Date, now()), p_ExpirationDate, p_ConfigurationId, p_ProjectId,
        p_MetaType, COALESCE(p_Count, 1), p_Data)
    RETURNING *;
$$ LANGUAGE sql;

-- E-mail notification settings of a project (EmailNotificationsRepositoryPostgre).
CREATE TABLE IF NOT EXISTS "EmailNotifications" (
    "Id" serial PRIMARY KEY,
    "ProjectId" uuid NOT NULL REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "Enable" boolean NOT NULL DEFAULT false,
    "Type" integer NOT NULL,
    "Subject" text NULL,
    "Address" text NULL,
    "Body" text NULL,
    "Data" text NULL,
    "LocalTimeZone" integer NULL
);

-- A null argument does not filter.
CREATE OR REPLACE FUNCTION "GetEmailNotifications"(p_ProjectId uuid, p_Id integer)
RETURNS SETOF "EmailNotifications" AS $$
    SELECT * FROM "EmailNotifications"
    WHERE (p_ProjectId IS NULL OR "ProjectId" = p_ProjectId) AND (p_Id IS NULL OR "Id" = p_Id)
    ORDER BY "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateEmailNotification"(p_Id integer, p_Enable boolean, p_Address text, p_Subject text, p_Body text, p_Data text, p_LocalTimeZone integer)
RETURNS void AS $$
    UPDATE "EmailNotifications" SET "Enable" = p_Enable, "Address" = p_Address, "Subject" = p_Subject, "Body" = p_Body, "Data" = p_Data,
        "LocalTimeZone" = p_LocalTimeZone
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- Notifications past their expiration date (NotificationRepositoryPostgre.CleanupOutDateNotifications).
CREATE OR REPLACE FUNCTION "CleanupOutDateNotifications"()
RETURNS void AS $$
    DELETE FROM "Notifications" WHERE "ExpirationDate" < now();
$$ LANGUAGE sql;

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
-- stopped primary left cancelling, pending, in progress, collecting, gathering or running (30, 60, 70, 82, 85, 89) as failed (50).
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
    UPDATE "MigrationReadiness" SET "Status" = 50 WHERE "Status" IN (30, 60, 70, 82, 85, 89);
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
    -- Notification ids as one array (NotificationRepositoryPostgre.SetNotificationsAsViewed, ArrayLongPostgre).
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'ArrayLong') THEN
        CREATE TYPE "ArrayLong" AS ("Id" bigint);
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
BEGIN
    DELETE FROM "ConfigurationMigrationItems" m WHERE m."ConfigurationId" = p_ConfigurationId
        AND m."Id" NOT IN (SELECT COALESCE(i."id", 0) FROM unnest(p_MigrationItems) i);
    -- MigrationItem_Change and MigrationItem_Insert (below, with the configuration functions).
    PERFORM "MigrationItem_Change"(p_ConfigurationId, p_MigrationItems, p_UpdateTs, p_UserId);
    PERFORM "MigrationItem_Insert"(p_ConfigurationId, ARRAY(SELECT i FROM unnest(p_MigrationItems) i WHERE COALESCE(i."id", 0) = 0), p_UpdateTs, p_UserId);
    UPDATE "Configurations" SET "ChangedOn" = p_UpdateTs, "ChangedBy" = p_UserId
    WHERE "Id" = p_ConfigurationId AND NOT COALESCE(p_SkipUpdateConfigurationFields, false);
END;
$$ LANGUAGE plpgsql;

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

-- One template of each e-mail notification kind (EmailNotificationType 0-3) for every project, disabled and empty until the
-- portal fills it (EmailTemplatesController.GetEmailTemplates/SaveEmailTemplate, EmailNotificationsMonitor reads it).
CREATE OR REPLACE FUNCTION "AddProjectEmailNotifications"()
RETURNS trigger AS $$
BEGIN
    INSERT INTO "EmailNotifications" ("ProjectId", "Enable", "Type", "Subject", "Address", "Body")
    SELECT NEW."Id", false, t, '', '', '' FROM generate_series(0, 3) AS t
    WHERE NOT EXISTS (SELECT 1 FROM "EmailNotifications" WHERE "ProjectId" = NEW."Id" AND "Type" = t);
    RETURN NEW;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE TRIGGER "ProjectEmailNotifications" AFTER INSERT ON "Projects" FOR EACH ROW EXECUTE FUNCTION "AddProjectEmailNotifications"();

-- Readiness scans, the checks of each scan (MigrationReadinessRepositoryPostgre InsertProgressEntry,
-- UpdateProgressEntry, GetProgress): one row per check, read back in the order the checks were added.
CREATE TABLE IF NOT EXISTS "MigrationReadinessProgress" (
    "Id" uuid PRIMARY KEY,
    "Seq" bigserial,
    "ConfigurationId" uuid NOT NULL,
    "Title" text NULL,
    "Message" text NULL,
    "Status" smallint NOT NULL DEFAULT 0,
    "ValidatorType" smallint NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS "IX_MigrationReadinessProgress_ConfigurationId" ON "MigrationReadinessProgress" ("ConfigurationId");

-- MigrationReadinessRepositoryPostgre.Get: the scan of a configuration, with the time the configuration last changed.
CREATE OR REPLACE FUNCTION "MigrationReadiness_Get"(p_ConfigurationId uuid)
RETURNS TABLE ("ConfigurationId" uuid, "ImportDomain" text, "CompletedDate" timestamptz, "Warnings" bigint, "ResultsPath" text,
    "Status" integer, "ConfigurationChangedOn" timestamptz) AS $$
    SELECT r."ConfigurationId", r."ImportDomain", r."CompletedDate", r."Warnings"::bigint, r."ResultsPath", r."Status"::integer,
        COALESCE(c."ChangedOn", r."ConfigurationChangedOn")
    FROM "MigrationReadiness" r LEFT JOIN "Configurations" c ON c."Id" = r."ConfigurationId"
    WHERE r."ConfigurationId" = p_ConfigurationId;
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.Insert (the portal's start of a scan): a new scan of the configuration
-- replaces the last one and its checks.
CREATE OR REPLACE FUNCTION "MigrationReadiness_Insert"(p_ConfigurationId uuid, p_ImportDomain text, p_CompletedDate timestamptz,
    p_Warnings bigint, p_ResultsPath text, p_Status smallint)
RETURNS void AS $$
    DELETE FROM "MigrationReadinessProgress" WHERE "ConfigurationId" = p_ConfigurationId;
    INSERT INTO "MigrationReadiness" ("ConfigurationId", "ImportDomain", "CompletedDate", "Warnings", "ResultsPath", "Status")
    VALUES (p_ConfigurationId, p_ImportDomain, p_CompletedDate, COALESCE(p_Warnings, 0), p_ResultsPath, p_Status)
    ON CONFLICT ("ConfigurationId") DO UPDATE SET "ImportDomain" = excluded."ImportDomain", "CompletedDate" = excluded."CompletedDate",
        "Warnings" = excluded."Warnings", "ResultsPath" = excluded."ResultsPath", "Status" = excluded."Status";
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.Update (the primary's scan and its stop): status, completion, warnings and
-- results of the scan; a scan the portal did not insert gets its row here.
CREATE OR REPLACE FUNCTION "MigrationReadiness_Update"(p_ConfigurationId uuid, p_CompletedDate timestamptz, p_Warnings bigint,
    p_ResultsPath text, p_Status smallint)
RETURNS void AS $$
    INSERT INTO "MigrationReadiness" ("ConfigurationId", "CompletedDate", "Warnings", "ResultsPath", "Status")
    VALUES (p_ConfigurationId, p_CompletedDate, COALESCE(p_Warnings, 0), p_ResultsPath, p_Status)
    ON CONFLICT ("ConfigurationId") DO UPDATE SET "CompletedDate" = excluded."CompletedDate", "Warnings" = excluded."Warnings",
        "ResultsPath" = excluded."ResultsPath", "Status" = excluded."Status";
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.InsertProgressEntry: one check of the scan (a check written again keeps its place).
CREATE OR REPLACE FUNCTION "MigrationReadiness_InsertProgressEntry"(p_Id uuid, p_ConfigurationId uuid, p_Title text, p_Message text,
    p_Status smallint, p_ValidatorType smallint)
RETURNS void AS $$
    INSERT INTO "MigrationReadinessProgress" ("Id", "ConfigurationId", "Title", "Message", "Status", "ValidatorType")
    VALUES (p_Id, p_ConfigurationId, p_Title, p_Message, p_Status, p_ValidatorType)
    ON CONFLICT ("Id") DO UPDATE SET "ConfigurationId" = excluded."ConfigurationId", "Title" = excluded."Title",
        "Message" = excluded."Message", "Status" = excluded."Status", "ValidatorType" = excluded."ValidatorType";
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.UpdateProgressEntry: the message and status of one check, by its own id.
CREATE OR REPLACE FUNCTION "MigrationReadiness_UpdateStatusProgressEntry"(p_Id uuid, p_Message text, p_Status smallint)
RETURNS void AS $$
    UPDATE "MigrationReadinessProgress" SET "Message" = p_Message, "Status" = p_Status WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.GetProgress: the checks of the configuration's scan in the order they were added.
CREATE OR REPLACE FUNCTION "MigrationReadiness_GetProgress"(p_ConfigurationId uuid)
RETURNS TABLE ("Id" uuid, "ConfigurationId" uuid, "Title" text, "Message" text, "Status" integer, "ValidatorType" integer) AS $$
    SELECT p."Id", p."ConfigurationId", p."Title", p."Message", p."Status"::integer, p."ValidatorType"::integer
    FROM "MigrationReadinessProgress" p WHERE p."ConfigurationId" = p_ConfigurationId
    ORDER BY p."Seq";
$$ LANGUAGE sql;

-- MigrationReadinessRepositoryPostgre.IsOtherRunning: a scan of another configuration is cancelling, pending,
-- in progress, collecting, gathering or running (30, 60, 70, 82, 85, 89).
CREATE OR REPLACE FUNCTION "MigrationReadiness_IsOtherRunning"(p_ConfigurationId uuid)
RETURNS boolean AS $$
    SELECT EXISTS (SELECT 1 FROM "MigrationReadiness"
        WHERE "ConfigurationId" <> p_ConfigurationId AND "Status" IN (30, 60, 70, 82, 85, 89));
$$ LANGUAGE sql;

-- Office co-existence runs, the steps of each run (OfficeCoExistenceRepositoryPostgre AddProgressStep,
-- UpdateProgressStep, GetProgress); a step's id is its place in the run.
CREATE TABLE IF NOT EXISTS "OfficeCoExistenceProgress" (
    "Id" serial PRIMARY KEY,
    "OfficeCoExistenceId" text NOT NULL,
    "Step" smallint NOT NULL DEFAULT 0,
    "Status" smallint NOT NULL DEFAULT 0,
    "Message" text NULL
);
CREATE INDEX IF NOT EXISTS "IX_OfficeCoExistenceProgress_OfficeCoExistenceId" ON "OfficeCoExistenceProgress" ("OfficeCoExistenceId");

-- OfficeCoExistenceRepositoryPostgre.Create (the portal's start of a run): one row per pair of domains; a new run
-- replaces the last one of the pair and its steps.
CREATE OR REPLACE FUNCTION "OfficeCoExistence_Create"(p_Id text, p_SourceDomain text, p_DestinationDomain text, p_Status smallint)
RETURNS void AS $$
    DELETE FROM "OfficeCoExistenceProgress" WHERE "OfficeCoExistenceId" = p_Id;
    INSERT INTO "OfficeCoExistence" ("Id", "SourceDomain", "DestinationDomain", "Status", "CompletedOn")
    VALUES (p_Id, p_SourceDomain, p_DestinationDomain, p_Status, NULL)
    ON CONFLICT ("Id") DO UPDATE SET "SourceDomain" = excluded."SourceDomain", "DestinationDomain" = excluded."DestinationDomain",
        "Status" = excluded."Status", "CompletedOn" = NULL;
$$ LANGUAGE sql;

-- OfficeCoExistenceRepositoryPostgre.GetById
CREATE OR REPLACE FUNCTION "OfficeCoExistence_GetById"(p_Id text)
RETURNS TABLE ("Id" text, "SourceDomain" text, "DestinationDomain" text, "Status" integer, "CompletedOn" timestamptz) AS $$
    SELECT o."Id", o."SourceDomain", o."DestinationDomain", o."Status"::integer, o."CompletedOn"
    FROM "OfficeCoExistence" o WHERE o."Id" = p_Id;
$$ LANGUAGE sql;

-- OfficeCoExistenceRepositoryPostgre.SetStatus: the completion time is the one given (none for a run still going).
CREATE OR REPLACE FUNCTION "OfficeCoExistence_SetStatus"(p_Id text, p_Status smallint, p_CompletedOn timestamptz)
RETURNS void AS $$
    UPDATE "OfficeCoExistence" SET "Status" = p_Status, "CompletedOn" = p_CompletedOn WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- OfficeCoExistenceRepositoryPostgre.AddProgressStep: returns the new step's id.
CREATE OR REPLACE FUNCTION "OfficeCoExistence_AddProgressStep"(p_OfficeCoExistenceId text, p_Step smallint, p_Message text, p_Status smallint)
RETURNS integer AS $$
    INSERT INTO "OfficeCoExistenceProgress" ("OfficeCoExistenceId", "Step", "Message", "Status")
    VALUES (p_OfficeCoExistenceId, p_Step, p_Message, p_Status)
    RETURNING "Id";
$$ LANGUAGE sql;

-- OfficeCoExistenceRepositoryPostgre.UpdateProgressStep
CREATE OR REPLACE FUNCTION "OfficeCoExistence_UpdateProgressStep"(p_Id integer, p_Status smallint, p_Message text)
RETURNS void AS $$
    UPDATE "OfficeCoExistenceProgress" SET "Status" = p_Status, "Message" = p_Message WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- OfficeCoExistenceRepositoryPostgre.GetProgress: the steps of the run in the order they were added.
CREATE OR REPLACE FUNCTION "OfficeCoExistence_GetProgress"(p_Id text)
RETURNS TABLE ("Id" integer, "OfficeCoExistenceId" text, "Step" integer, "Status" integer, "Message" text) AS $$
    SELECT s."Id", s."OfficeCoExistenceId", s."Step"::integer, s."Status"::integer, s."Message"
    FROM "OfficeCoExistenceProgress" s WHERE s."OfficeCoExistenceId" = p_Id
    ORDER BY s."Id";
$$ LANGUAGE sql;

-- Environment scans (EnvironmentScanRepositoryPostgre; the service's EnvironmentScanService and
-- runner write, the portal's EnvironmentScanController reads): one row per configuration and
-- report type; starting a scan again keeps the last reports until the new ones are written.
CREATE TABLE IF NOT EXISTS "EnvironmentScans" (
    "Id" serial PRIMARY KEY,
    "ConfigurationId" uuid NOT NULL,
    "ScanReportType" smallint NOT NULL,
    "Status" smallint NOT NULL DEFAULT 0,
    "Options" text NULL,
    "FileReport" text NULL,
    "MailReport" text NULL,
    "ProgressState" text NULL,
    "Start" timestamptz NULL,
    "End" timestamptz NULL,
    "ImportItemsCompletedOn" timestamptz NULL,
    "ImportedItemsCount" integer NULL,
    UNIQUE ("ConfigurationId", "ScanReportType")
);

-- EnvironmentScanRepositoryPostgre.StartScan
CREATE OR REPLACE FUNCTION "StartScanEnvironment"(p_ConfigurationId uuid, p_ScanReportTypeId smallint, p_StatusId smallint, p_Options text,
    p_StartDate timestamptz, p_State text)
RETURNS void AS $$
    INSERT INTO "EnvironmentScans" ("ConfigurationId", "ScanReportType", "Status", "Options", "ProgressState", "Start")
    VALUES (p_ConfigurationId, p_ScanReportTypeId, p_StatusId, p_Options, p_State, p_StartDate)
    ON CONFLICT ("ConfigurationId", "ScanReportType") DO UPDATE
    SET "Status" = p_StatusId, "Options" = p_Options, "ProgressState" = p_State, "Start" = p_StartDate, "End" = NULL;
$$ LANGUAGE sql;

-- EnvironmentScanRepositoryPostgre.UpdateScanReport
CREATE OR REPLACE FUNCTION "UpdateScanEnvironmentReport"(p_ConfigurationId uuid, p_ScanReportTypeId smallint, p_StatusId smallint, p_FileReport text,
    p_MailReport text, p_EndDate timestamptz, p_State text)
RETURNS void AS $$
    INSERT INTO "EnvironmentScans" ("ConfigurationId", "ScanReportType", "Status", "FileReport", "MailReport", "ProgressState", "End")
    VALUES (p_ConfigurationId, p_ScanReportTypeId, p_StatusId, p_FileReport, p_MailReport, p_State, p_EndDate)
    ON CONFLICT ("ConfigurationId", "ScanReportType") DO UPDATE
    SET "Status" = p_StatusId, "FileReport" = p_FileReport, "MailReport" = p_MailReport, "ProgressState" = p_State, "End" = p_EndDate;
$$ LANGUAGE sql;

-- EnvironmentScanRepositoryPostgre.GetScanReport
CREATE OR REPLACE FUNCTION "GetScanEnvironmentReport"(p_ConfigurationId uuid, p_ScanReportTypeId smallint)
RETURNS TABLE ("Id" integer, "ConfigurationId" uuid, "ScanReportType" integer, "Status" integer, "Options" text, "FileReport" text, "MailReport" text,
    "ProgressState" text, "Start" timestamptz, "End" timestamptz, "ImportItemsCompletedOn" timestamptz, "ImportedItemsCount" integer) AS $$
    SELECT s."Id", s."ConfigurationId", s."ScanReportType"::integer, s."Status"::integer, s."Options", s."FileReport", s."MailReport",
        s."ProgressState", s."Start", s."End", s."ImportItemsCompletedOn", s."ImportedItemsCount"
    FROM "EnvironmentScans" s WHERE s."ConfigurationId" = p_ConfigurationId AND s."ScanReportType" = p_ScanReportTypeId;
$$ LANGUAGE sql;

-- EnvironmentScanRepositoryPostgre.UpdateImportItemsState: every scan row of the configuration.
CREATE OR REPLACE FUNCTION "UpdateScanEnvironmentImportItemsState"(p_configurationId uuid, p_completedOn timestamptz, p_itemsCount integer)
RETURNS void AS $$
    UPDATE "EnvironmentScans" SET "ImportItemsCompletedOn" = p_completedOn, "ImportedItemsCount" = p_itemsCount
    WHERE "ConfigurationId" = p_configurationId;
$$ LANGUAGE sql;

-- Project licences (ProjectRepositoryPostgre.GetLicense/SetLicense; LicenseManager, automation API): the key kept with a project.
CREATE TABLE IF NOT EXISTS "ProjectLicenses" (
    "ProjectId" uuid PRIMARY KEY REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "LicenseKey" text NULL,
    "UpdatedOn" timestamptz NOT NULL DEFAULT (now()),
    "Data" text NULL
);

-- ProjectRepositoryPostgre.GetLicense
CREATE OR REPLACE FUNCTION "GetProjectLicense"(p_ProjectId uuid)
RETURNS SETOF "ProjectLicenses" AS $$
    SELECT * FROM "ProjectLicenses" WHERE "ProjectId" = p_ProjectId;
$$ LANGUAGE sql;

-- ProjectRepositoryPostgre.SetLicense (both forms)
CREATE OR REPLACE FUNCTION "SetProjectLicense"(p_ProjectId uuid, p_LicenseKey text, p_UpdatedOn timestamptz, p_Data text)
RETURNS void AS $$
    INSERT INTO "ProjectLicenses" ("ProjectId", "LicenseKey", "UpdatedOn", "Data") VALUES (p_ProjectId, p_LicenseKey, COALESCE(p_UpdatedOn, now()), p_Data)
    ON CONFLICT ("ProjectId") DO UPDATE SET "LicenseKey" = excluded."LicenseKey", "UpdatedOn" = excluded."UpdatedOn", "Data" = excluded."Data";
$$ LANGUAGE sql;

-- ProjectRepositoryPostgre.GetByDomain/GetProjectByDomainName: the project of a domain, whatever its case.
CREATE OR REPLACE FUNCTION "GetProjectByDomain"(p_DomainName text)
RETURNS SETOF "Projects" AS $$
    SELECT * FROM "Projects" WHERE lower("Domain") = lower(p_DomainName) ORDER BY "CreatedOn" LIMIT 1;
$$ LANGUAGE sql;

-- ProjectRepositoryPostgre.GetPaged (automation API's project list): page p_PageNumber (from 1) in ref1, the count in ref2.
-- (Npgsql names the arguments as the repository spells them, so the two names are quoted.)
CREATE OR REPLACE PROCEDURE "GetPagedProjects"("p_PageNumber" integer, "p_PageSize" integer, INOUT ref1 refcursor, INOUT ref2 refcursor)
AS $$
BEGIN
    ref1 := 'GetPagedProjects_ref1';
    OPEN ref1 FOR
        SELECT * FROM "Projects" ORDER BY "CreatedOn", "Id"
        LIMIT GREATEST("p_PageSize", 0) OFFSET GREATEST("p_PageNumber" - 1, 0) * GREATEST("p_PageSize", 0);
    ref2 := 'GetPagedProjects_ref2';
    OPEN ref2 FOR SELECT COUNT(*)::integer FROM "Projects";
END;
$$ LANGUAGE plpgsql;

-- The ids of a project's migration items (their import names, the id the migration knows them by) in all its configurations
-- (MigrationItemRepositoryPostgre.GetIdItemsByProjectId; MigrationHistoryAllocator exports their history from Redis).
CREATE OR REPLACE FUNCTION "MigrationItem_GetIdItemsByProjectId"(p_ProjectId uuid)
RETURNS SETOF text AS $$
    SELECT DISTINCT i."ImportName" FROM "ConfigurationMigrationItems" i JOIN "Configurations" c ON c."Id" = i."ConfigurationId"
    WHERE c."ProjectId" = p_ProjectId AND COALESCE(i."ImportName", '') <> ''
    ORDER BY 1;
$$ LANGUAGE sql;

-- Cloud Config (CloudConfig*RepositoryPostgre; the portal's Cloud Config administration, logs and the client's GetSettings/SetCloudConfigLog).
CREATE TABLE IF NOT EXISTS "CloudConfigSettings" (
    "Id" serial PRIMARY KEY,
    "ProjectId" uuid NOT NULL UNIQUE REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "EnabledCloudConfig" boolean NOT NULL DEFAULT false,
    "EnabledForceMigration" boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS "CloudConfigAdministrationItems" (
    "Id" serial PRIMARY KEY,
    "ProjectId" uuid NOT NULL REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "ImportName" text NOT NULL,
    "UserId" text NULL,
    "MigrateOutlookProfile" boolean NOT NULL DEFAULT false,
    UNIQUE ("ProjectId", "ImportName")
);

CREATE TABLE IF NOT EXISTS "CloudConfigLogs" (
    "Id" serial PRIMARY KEY,
    "CloudConfigAdministrationItemId" integer NULL,
    "ProjectId" uuid NOT NULL,
    "ImportName" text NULL,
    "Action" text NULL,
    "Description" text NULL,
    "IpAddress" text NULL,
    "Date" timestamp NOT NULL DEFAULT (now()),
    "ClientVersion" text NULL
);
CREATE INDEX IF NOT EXISTS "IX_CloudConfigLogs_ProjectId" ON "CloudConfigLogs" ("ProjectId");

-- CloudConfigSettingsRepositoryPostgre.GetByProjectId: a project's switches (off where none were set); no row for an unknown project.
CREATE OR REPLACE FUNCTION "GetCloudConfigSettingsItem"(p_ProjectId uuid)
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "Domain" text, "EnabledCloudConfig" boolean, "EnabledForceMigration" boolean) AS $$
    SELECT COALESCE(s."Id", 0), p."Id", p."Domain", COALESCE(s."EnabledCloudConfig", false), COALESCE(s."EnabledForceMigration", false)
    FROM "Projects" p LEFT JOIN "CloudConfigSettings" s ON s."ProjectId" = p."Id"
    WHERE p."Id" = p_ProjectId;
$$ LANGUAGE sql;

-- CloudConfigSettingsRepositoryPostgre.GetAll(projectIds)
CREATE OR REPLACE FUNCTION "GetCloudConfigSettingsItems"(p_ProjectIds uuid[])
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "Domain" text, "EnabledCloudConfig" boolean, "EnabledForceMigration" boolean) AS $$
    SELECT COALESCE(s."Id", 0), p."Id", p."Domain", COALESCE(s."EnabledCloudConfig", false), COALESCE(s."EnabledForceMigration", false)
    FROM "Projects" p LEFT JOIN "CloudConfigSettings" s ON s."ProjectId" = p."Id"
    WHERE p."Id" = ANY(p_ProjectIds)
    ORDER BY p."Domain";
$$ LANGUAGE sql;

-- CloudConfigSettingsRepositoryPostgre.Insert/Update: one row per project.
CREATE OR REPLACE FUNCTION "UpdateCloudConfigSettingsItem"(p_ProjectId uuid, p_EnabledCloudConfig boolean, p_EnabledForceMigration boolean)
RETURNS void AS $$
    INSERT INTO "CloudConfigSettings" ("ProjectId", "EnabledCloudConfig", "EnabledForceMigration") VALUES (p_ProjectId, p_EnabledCloudConfig, p_EnabledForceMigration)
    ON CONFLICT ("ProjectId") DO UPDATE SET "EnabledCloudConfig" = excluded."EnabledCloudConfig", "EnabledForceMigration" = excluded."EnabledForceMigration";
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre: the project's users (import names of its batches, or of one batch) with their item; "Id" -1 where none.
CREATE OR REPLACE FUNCTION "GetCloudConfigAdministrationUsers"(p_ProjectId uuid, p_ConfigurationId uuid, p_Filter text)
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "UserId" text, "ImportName" text, "Migrate" boolean, "MigrateOutlookProfile" boolean,
               "EnabledCloudConfig" boolean, "EnabledForceMigration" boolean) AS $$
    WITH users AS (
        SELECT DISTINCT m."ImportName" FROM "ConfigurationMigrationItems" m JOIN "Configurations" c ON c."Id" = m."ConfigurationId"
        WHERE c."ProjectId" = p_ProjectId AND NOT c."IsDeleted" AND (p_ConfigurationId IS NULL OR c."Id" = p_ConfigurationId)
              AND COALESCE(m."ImportName", '') <> ''
        UNION
        SELECT a."ImportName" FROM "CloudConfigAdministrationItems" a WHERE a."ProjectId" = p_ProjectId AND p_ConfigurationId IS NULL)
    SELECT COALESCE(a."Id", -1), p_ProjectId, a."UserId", u."ImportName", COALESCE(a."MigrateOutlookProfile", false), COALESCE(a."MigrateOutlookProfile", false),
           COALESCE(s."EnabledCloudConfig", false), COALESCE(s."EnabledForceMigration", false)
    FROM users u
    LEFT JOIN "CloudConfigAdministrationItems" a ON a."ProjectId" = p_ProjectId AND lower(a."ImportName") = lower(u."ImportName")
    LEFT JOIN "CloudConfigSettings" s ON s."ProjectId" = p_ProjectId
    WHERE COALESCE(p_Filter, '') = '' OR u."ImportName" ILIKE '%' || p_Filter || '%';
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.GetAll: one page (p_PageNumber from 0; a size of 0 gives all), sorted by ImportName or Migrate.
CREATE OR REPLACE FUNCTION "GetCloudConfigAdministrationItems"(p_ProjectId uuid, p_ConfigurationId uuid, p_PageSize integer, p_PageNumber integer,
    p_SortColumn text, p_SortDirection text, p_Filter text)
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "UserId" text, "ImportName" text, "Migrate" boolean, "MigrateOutlookProfile" boolean,
               "EnabledCloudConfig" boolean, "EnabledForceMigration" boolean) AS $$
    SELECT u.* FROM "GetCloudConfigAdministrationUsers"(p_ProjectId, p_ConfigurationId, p_Filter) u
    ORDER BY CASE WHEN p_SortColumn = 'Migrate' AND p_SortDirection = 'Asc' THEN u."Migrate" END ASC,
             CASE WHEN p_SortColumn = 'Migrate' AND p_SortDirection <> 'Asc' THEN u."Migrate" END DESC,
             CASE WHEN p_SortDirection = 'Asc' THEN lower(u."ImportName") END ASC,
             CASE WHEN p_SortDirection <> 'Asc' THEN lower(u."ImportName") END DESC
    LIMIT CASE WHEN p_PageSize > 0 THEN p_PageSize END OFFSET CASE WHEN p_PageSize > 0 THEN p_PageSize * GREATEST(p_PageNumber, 0) ELSE 0 END;
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.GetAll: the count of all pages.
CREATE OR REPLACE FUNCTION "GetCloudConfigAdministrationItemsCount"(p_ProjectId uuid, p_ConfigurationId uuid, p_Filter text)
RETURNS integer AS $$
    SELECT COUNT(*)::integer FROM "GetCloudConfigAdministrationUsers"(p_ProjectId, p_ConfigurationId, p_Filter);
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.GetIds: import name and item id ("Id" -1 where none) of every listed user.
CREATE OR REPLACE FUNCTION "GetCloudConfigItemIds"(p_ProjectId uuid, p_ConfigurationId uuid, p_Filter text)
RETURNS TABLE ("ImportName" text, "Id" integer) AS $$
    SELECT u."ImportName", u."Id" FROM "GetCloudConfigAdministrationUsers"(p_ProjectId, p_ConfigurationId, p_Filter) u;
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.GetByProjectIdAndImportName: the client asks with the user's name before '@' (or the whole name).
CREATE OR REPLACE FUNCTION "GetCloudConfigAdministrationItem"(p_ProjectId uuid, p_ImportName text)
RETURNS TABLE ("Id" integer, "ProjectId" uuid, "UserId" text, "ImportName" text, "Migrate" boolean, "MigrateOutlookProfile" boolean,
               "EnabledCloudConfig" boolean, "EnabledForceMigration" boolean) AS $$
    SELECT a."Id", a."ProjectId", a."UserId", a."ImportName", a."MigrateOutlookProfile", a."MigrateOutlookProfile",
           COALESCE(s."EnabledCloudConfig", false), COALESCE(s."EnabledForceMigration", false)
    FROM "CloudConfigAdministrationItems" a LEFT JOIN "CloudConfigSettings" s ON s."ProjectId" = a."ProjectId"
    WHERE a."ProjectId" = p_ProjectId AND lower(split_part(a."ImportName", '@', 1)) = lower(split_part(p_ImportName, '@', 1))
    ORDER BY a."Id" LIMIT 1;
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.Update: sets one user's switch, making the user's item where there is none.
CREATE OR REPLACE FUNCTION "UpdateCloudConfigAdministrationItems"(p_ProjectId uuid, p_ImportName text, p_MigrateOutlookProfile boolean)
RETURNS void AS $$
    INSERT INTO "CloudConfigAdministrationItems" ("ProjectId", "ImportName", "MigrateOutlookProfile") VALUES (p_ProjectId, p_ImportName, p_MigrateOutlookProfile)
    ON CONFLICT ("ProjectId", "ImportName") DO UPDATE SET "MigrateOutlookProfile" = excluded."MigrateOutlookProfile";
$$ LANGUAGE sql;

-- CloudConfigAdministrationRepositoryPostgre.UpdateAll: sets the switch of items by id and of users by name (making their items); returns name and id of each.
CREATE OR REPLACE FUNCTION "UpdateAllCloudConfigAdministrationItems"(p_ProjectId uuid, p_ImportNames text[], p_Ids integer[], p_MigrateOutlookProfile boolean)
RETURNS TABLE ("ImportName" text, "Id" integer) AS $$
    WITH named AS (
        INSERT INTO "CloudConfigAdministrationItems" ("ProjectId", "ImportName", "MigrateOutlookProfile")
        SELECT p_ProjectId, n, p_MigrateOutlookProfile FROM unnest(COALESCE(p_ImportNames, '{}'::text[])) n
        ON CONFLICT ("ProjectId", "ImportName") DO UPDATE SET "MigrateOutlookProfile" = excluded."MigrateOutlookProfile"
        RETURNING "ImportName", "Id"),
    byid AS (
        UPDATE "CloudConfigAdministrationItems" SET "MigrateOutlookProfile" = p_MigrateOutlookProfile
        WHERE "ProjectId" = p_ProjectId AND "Id" = ANY(COALESCE(p_Ids, '{}'::integer[]))
        RETURNING "ImportName", "Id")
    SELECT * FROM named UNION SELECT * FROM byid;
$$ LANGUAGE sql;

-- CloudConfigLogsRepositoryPostgre.Insert: returns the new id.
CREATE OR REPLACE FUNCTION "InsertCloudConfigLog"(p_CloudConfigAdministrationItemId integer, p_ProjectId uuid, p_ImportName text, p_Action text,
    p_Description text, p_IpAddress text, p_Date timestamp, p_ClientVersion text)
RETURNS integer AS $$
    INSERT INTO "CloudConfigLogs" ("CloudConfigAdministrationItemId", "ProjectId", "ImportName", "Action", "Description", "IpAddress", "Date", "ClientVersion")
    VALUES (NULLIF(p_CloudConfigAdministrationItemId, 0), p_ProjectId, p_ImportName, p_Action, p_Description, p_IpAddress, COALESCE(p_Date, now()), p_ClientVersion)
    RETURNING "Id";
$$ LANGUAGE sql;

-- CloudConfigLogsRepositoryPostgre.GetAll(itemId)
CREATE OR REPLACE FUNCTION "GetCloudConfigLogs"(p_CloudConfigAdministrationItemId integer)
RETURNS SETOF "CloudConfigLogs" AS $$
    SELECT * FROM "CloudConfigLogs" WHERE "CloudConfigAdministrationItemId" = p_CloudConfigAdministrationItemId ORDER BY "Date", "Id";
$$ LANGUAGE sql;

-- CloudConfigLogsRepositoryPostgre.GetByProjectIdAndImportName: a project's log lines (of one user where a name is given) through the
-- page's filters (text filters match a part; p_ItemType 1 = lines of users with an item, 2 = without).
CREATE OR REPLACE FUNCTION "GetCloudConfigLogsFiltered"(p_ProjectId uuid, p_ImportName text, p_FilterImportName text, p_Action text,
    p_Description text, p_ClientVersion text, p_ItemType integer)
RETURNS SETOF "CloudConfigLogs" AS $$
    SELECT * FROM "CloudConfigLogs" l
    WHERE l."ProjectId" = p_ProjectId
      AND (COALESCE(p_ImportName, '') = '' OR lower(l."ImportName") = lower(p_ImportName))
      AND (COALESCE(p_FilterImportName, '') = '' OR l."ImportName" ILIKE '%' || p_FilterImportName || '%')
      AND (COALESCE(p_Action, '') = '' OR l."Action" = p_Action)
      AND (COALESCE(p_Description, '') = '' OR l."Description" ILIKE '%' || p_Description || '%')
      AND (COALESCE(p_ClientVersion, '') = '' OR l."ClientVersion" ILIKE '%' || p_ClientVersion || '%')
      AND (COALESCE(p_ItemType, 0) = 0 OR (p_ItemType = 1) = (l."CloudConfigAdministrationItemId" IS NOT NULL));
$$ LANGUAGE sql;

-- CloudConfigLogsRepositoryPostgre.GetByProjectIdAndImportName: one page (p_PageNumber from 0; a size of 0 gives all).
CREATE OR REPLACE FUNCTION "GetCloudConfigLogsByProjectIdAndImportName"(p_ProjectId uuid, p_ImportName text, p_PageSize integer, p_PageNumber integer,
    p_SortColumn text, p_SortDirection text, p_FilterImportName text, p_Action text, p_Description text, p_ClientVersion text, p_ItemType integer)
RETURNS SETOF "CloudConfigLogs" AS $$
    SELECT l.* FROM "GetCloudConfigLogsFiltered"(p_ProjectId, p_ImportName, p_FilterImportName, p_Action, p_Description, p_ClientVersion, p_ItemType) l
    ORDER BY CASE WHEN COALESCE(p_SortColumn, 'Date') IN ('Date', 'ActionTime', '') AND p_SortDirection = 'Asc' THEN l."Date" END ASC,
             CASE WHEN COALESCE(p_SortColumn, 'Date') IN ('Date', 'ActionTime', '') AND p_SortDirection <> 'Asc' THEN l."Date" END DESC,
             CASE WHEN p_SortDirection = 'Asc' THEN CASE p_SortColumn WHEN 'Action' THEN l."Action" WHEN 'ImportName' THEN l."ImportName"
                 WHEN 'Description' THEN l."Description" WHEN 'ClientVersion' THEN l."ClientVersion" WHEN 'IpAddress' THEN l."IpAddress" END END ASC,
             CASE WHEN p_SortDirection <> 'Asc' THEN CASE p_SortColumn WHEN 'Action' THEN l."Action" WHEN 'ImportName' THEN l."ImportName"
                 WHEN 'Description' THEN l."Description" WHEN 'ClientVersion' THEN l."ClientVersion" WHEN 'IpAddress' THEN l."IpAddress" END END DESC,
             l."Id"
    LIMIT CASE WHEN p_PageSize > 0 THEN p_PageSize END OFFSET CASE WHEN p_PageSize > 0 THEN p_PageSize * GREATEST(p_PageNumber, 0) ELSE 0 END;
$$ LANGUAGE sql;

-- CloudConfigLogsRepositoryPostgre.GetByProjectIdAndImportName: the count of all pages.
CREATE OR REPLACE FUNCTION "GetCloudConfigLogsCount"(p_ProjectId uuid, p_ImportName text, p_FilterImportName text, p_Action text,
    p_Description text, p_ClientVersion text, p_ItemType integer)
RETURNS integer AS $$
    SELECT COUNT(*)::integer FROM "GetCloudConfigLogsFiltered"(p_ProjectId, p_ImportName, p_FilterImportName, p_Action, p_Description, p_ClientVersion, p_ItemType);
$$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre (052 ReportManager stores, 059 ProgressController/ConnectionBatchesProgressController read): the zipped
-- report of a configuration, one per kind ("ReportType" = ConfigurationReportType: 0 total, 1 per item, 2 total failure items, 3 per item failure items).
CREATE TABLE IF NOT EXISTS "ConfigurationReports" (
    "Id" serial PRIMARY KEY,
    "ConfigurationId" uuid NOT NULL,
    "MigrationItemId" text NULL,
    "ReportType" smallint NOT NULL,
    "GeneratedOn" timestamptz NOT NULL DEFAULT (now()),
    "ReportData" bytea NULL
);

-- ConfigurationReportRepositoryPostgre: a new report of a kind replaces the last one of that kind and item.
CREATE OR REPLACE FUNCTION "ConfigurationReports_Replace"(p_ConfigurationId uuid, p_MigrationItemId text, p_ReportType smallint, p_GeneratedOn timestamptz, p_ReportData bytea)
RETURNS void AS $$
    DELETE FROM "ConfigurationReports" WHERE "ConfigurationId" = p_ConfigurationId AND "ReportType" = p_ReportType
        AND COALESCE("MigrationItemId", '') = COALESCE(p_MigrationItemId, '');
    INSERT INTO "ConfigurationReports" ("ConfigurationId", "MigrationItemId", "ReportType", "GeneratedOn", "ReportData")
    VALUES (p_ConfigurationId, p_MigrationItemId, p_ReportType, COALESCE(p_GeneratedOn, now()), p_ReportData);
$$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre: the report of a kind and item (none for a total kind).
CREATE OR REPLACE FUNCTION "ConfigurationReports_Get"(p_ConfigurationId uuid, p_MigrationItemId text, p_ReportType smallint)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz, "ReportData" bytea) AS $$
    SELECT r."ConfigurationId", r."MigrationItemId", r."GeneratedOn", r."ReportData" FROM "ConfigurationReports" r
    WHERE r."ConfigurationId" = p_ConfigurationId AND r."ReportType" = p_ReportType AND COALESCE(r."MigrationItemId", '') = COALESCE(p_MigrationItemId, '')
    ORDER BY r."Id" DESC LIMIT 1;
$$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre.AddTotalReport / AddIndividualReport
CREATE OR REPLACE FUNCTION "InsertTotalConfigurationReport"(p_ConfigurationId uuid, p_GeneratedOn timestamptz, p_ReportData bytea)
RETURNS void AS $$ SELECT "ConfigurationReports_Replace"(p_ConfigurationId, NULL, 0::smallint, p_GeneratedOn, p_ReportData); $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION "InsertIndividualConfigurationReport"(p_ConfigurationId uuid, p_MigrationItemId text, p_GeneratedOn timestamptz, p_ReportData bytea)
RETURNS void AS $$ SELECT "ConfigurationReports_Replace"(p_ConfigurationId, p_MigrationItemId, 1::smallint, p_GeneratedOn, p_ReportData); $$ LANGUAGE sql;
-- ConfigurationReportRepositoryPostgre.AddFailureItemsTotalReport / AddFailureItemsIndividualReport
CREATE OR REPLACE FUNCTION "InsertTotalFailureItemsConfigurationReport"(p_ConfigurationId uuid, p_GeneratedOn timestamptz, p_ReportData bytea)
RETURNS void AS $$ SELECT "ConfigurationReports_Replace"(p_ConfigurationId, NULL, 2::smallint, p_GeneratedOn, p_ReportData); $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION "InsertIndividualFailureItemsConfigurationReport"(p_ConfigurationId uuid, p_MigrationItemId text, p_GeneratedOn timestamptz, p_ReportData bytea)
RETURNS void AS $$ SELECT "ConfigurationReports_Replace"(p_ConfigurationId, p_MigrationItemId, 3::smallint, p_GeneratedOn, p_ReportData); $$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre.GetTotalReport / GetIndividualReport / GetFailureItemsTotalReport / GetFailureItemsIndividualReport
CREATE OR REPLACE FUNCTION "GetTotalConfigurationReport"(p_ConfigurationId uuid)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz, "ReportData" bytea) AS $$
    SELECT * FROM "ConfigurationReports_Get"(p_ConfigurationId, NULL, 0::smallint); $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION "GetIndividualConfigurationReport"(p_ConfigurationId uuid, p_MigrationItemId text)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz, "ReportData" bytea) AS $$
    SELECT * FROM "ConfigurationReports_Get"(p_ConfigurationId, p_MigrationItemId, 1::smallint); $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION "GetTotalFailureItemsConfigurationReport"(p_ConfigurationId uuid)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz, "ReportData" bytea) AS $$
    SELECT * FROM "ConfigurationReports_Get"(p_ConfigurationId, NULL, 2::smallint); $$ LANGUAGE sql;
CREATE OR REPLACE FUNCTION "GetIndividualFailureItemsConfigurationReport"(p_ConfigurationId uuid, p_MigrationItemId text)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz, "ReportData" bytea) AS $$
    SELECT * FROM "ConfigurationReports_Get"(p_ConfigurationId, p_MigrationItemId, 3::smallint); $$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre.GetTotalReportInfo: the total report's fields without its data.
CREATE OR REPLACE FUNCTION "GetTotalConfigurationReportInfo"(p_ConfigurationId uuid)
RETURNS TABLE ("ConfigurationId" uuid, "MigrationItemId" text, "GeneratedOn" timestamptz) AS $$
    SELECT r."ConfigurationId", r."MigrationItemId", r."GeneratedOn" FROM "ConfigurationReports_Get"(p_ConfigurationId, NULL, 0::smallint) r; $$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre.GetReportSize: the size of the stored report of a kind (no row when there is none).
CREATE OR REPLACE FUNCTION "GetConfigurationReportSize"(p_ConfigurationId uuid, p_ReportType smallint, p_MigrationItemId text)
RETURNS TABLE ("ReportDataSizeBytes" bigint, "GeneratedOn" timestamptz) AS $$
    SELECT COALESCE(length(r."ReportData"), 0)::bigint, r."GeneratedOn" FROM "ConfigurationReports_Get"(p_ConfigurationId, p_MigrationItemId, p_ReportType) r; $$ LANGUAGE sql;

-- ConfigurationReportRepositoryPostgre.Delete: every report of the configuration.
CREATE OR REPLACE FUNCTION "DeleteConfigurationReports"(p_ConfigurationId uuid)
RETURNS void AS $$ DELETE FROM "ConfigurationReports" WHERE "ConfigurationId" = p_ConfigurationId; $$ LANGUAGE sql;

-- A project's connection pairs, oldest first (ProjectConnectionRepositoryPostgre.GetProjectConnectionsByProjectId; EmailNotificationsMonitor.PrepareConfiguration sends through the first one's destination).
CREATE OR REPLACE FUNCTION "GetProjectConnectionsByProjectId"(p_ProjectId uuid)
RETURNS SETOF "ProjectConnections" AS $$
    SELECT * FROM "ProjectConnections" WHERE "ProjectId" = p_ProjectId ORDER BY "Id";
$$ LANGUAGE sql;

-- A new connection pair of a project (ProjectConnectionRepositoryPostgre.Insert).
CREATE OR REPLACE FUNCTION "InsertProjectConnection"(p_ProjectId uuid, p_SourceConnectionId integer, p_DestinationConnectionId integer,
    p_CreatedBy uuid, p_CreatedOn timestamptz)
RETURNS void AS $$
    INSERT INTO "ProjectConnections" ("ProjectId", "SourceConnectionId", "DestinationConnectionId", "CreatedBy", "CreatedOn")
    VALUES (p_ProjectId, p_SourceConnectionId, p_DestinationConnectionId, p_CreatedBy, COALESCE(p_CreatedOn, now()));
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetProjectLicenseKey (the co-existence run's licence step by its configuration id; the
-- environment scan passes its project id): the licence key kept with the project.
CREATE OR REPLACE FUNCTION "GetConfigurationLicenseKey"(p_Id uuid)
RETURNS text AS $$
    SELECT l."LicenseKey" FROM "ProjectLicenses" l
    WHERE l."ProjectId" = p_Id OR l."ProjectId" = (SELECT c."ProjectId" FROM "Configurations" c WHERE c."Id" = p_Id)
    LIMIT 1;
$$ LANGUAGE sql;

-- CloudConfigMsiSettingsRepositoryPostgre (M14 CloudConfigBuildManager.GenerateInstaller; the portal's DownloadMsi reads GetCloudConfigMsiFileSettings): the Cloud Config installers built per project.
CREATE TABLE IF NOT EXISTS "CloudConfigMsiSettings" (
    "FileId" uuid PRIMARY KEY,
    "ProjectId" uuid NOT NULL,
    "Version" text NOT NULL,
    "Name" text NOT NULL,
    "ServiceUrl" text NOT NULL,
    "MsiFilePath" text NULL,
    "CreatedOn" timestamptz NOT NULL DEFAULT now()
);
-- CloudConfigMsiSettingsRepositoryPostgre.Insert
CREATE OR REPLACE FUNCTION "InsertCloudConfigMsiSettings"(p_ProjectId uuid, p_FileId uuid, p_Version text, p_Name text, p_ServiceUrl text, p_MsiFilePath text)
RETURNS void AS $$
    INSERT INTO "CloudConfigMsiSettings" ("FileId", "ProjectId", "Version", "Name", "ServiceUrl", "MsiFilePath")
    VALUES (p_FileId, p_ProjectId, p_Version, p_Name, p_ServiceUrl, p_MsiFilePath);
$$ LANGUAGE sql;
-- CloudConfigMsiSettingsRepositoryPostgre.GetFileId: the newest installer built for the same project, version, name and service URL.
CREATE OR REPLACE FUNCTION "GetCloudConfigMsiFileId"(p_ProjectId uuid, p_Version text, p_Name text, p_ServiceUrl text)
RETURNS uuid AS $$
    SELECT "FileId" FROM "CloudConfigMsiSettings"
    WHERE "ProjectId" = p_ProjectId AND "Version" = p_Version AND "Name" = p_Name AND "ServiceUrl" = p_ServiceUrl
    ORDER BY "CreatedOn" DESC LIMIT 1;
$$ LANGUAGE sql;
-- CloudConfigMsiSettingsRepositoryPostgre.GetFileMsiSettings
CREATE OR REPLACE FUNCTION "GetCloudConfigMsiFileSettings"(p_FileId uuid)
RETURNS TABLE ("ProjectId" uuid, "FileId" uuid, "Version" text, "Name" text, "ServiceUrl" text, "MsiFilePath" text) AS $$
    SELECT "ProjectId", "FileId", "Version", "Name", "ServiceUrl", "MsiFilePath" FROM "CloudConfigMsiSettings" WHERE "FileId" = p_FileId;
$$ LANGUAGE sql;

-- Users page (UsersController.DeleteUsers -> MigrationItemRepositoryPostgre.DeleteMigrationItems): the given items of the configuration, all of them when no id is given.
CREATE OR REPLACE FUNCTION "MigrationItem_Delete"(p_ConfigurationId uuid, p_ArrayItems "Array"[], p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    DELETE FROM "ConfigurationMigrationItems" m WHERE m."ConfigurationId" = p_ConfigurationId
        AND (COALESCE(cardinality(p_ArrayItems), 0) = 0 OR m."Id" IN (SELECT a."Id" FROM unnest(p_ArrayItems) a));
    UPDATE "Configurations" SET "ChangedOn" = p_UpdateTs, "ChangedBy" = p_UserId WHERE "Id" = p_ConfigurationId;
$$ LANGUAGE sql;

-- Users page (UsersController.MigratePropertyChange -> MigrationItemRepositoryPostgre.ChangeMigrateFlag): the Migrate flag of the given items.
CREATE OR REPLACE FUNCTION "MigrationItem_ChangeMigrateFlag"(p_ConfigurationId uuid, p_ArrayItems "Array"[], p_Migrate boolean, p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" SET "Migrate" = p_Migrate, "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    WHERE "ConfigurationId" = p_ConfigurationId AND "Id" IN (SELECT a."Id" FROM unnest(p_ArrayItems) a);
$$ LANGUAGE sql;

-- Users page and schedule model (UserManager.GetSummaryInfo -> MigrationItemRepositoryPostgre.GetSummaryInfo): all items and those to migrate.
CREATE OR REPLACE FUNCTION "MigrationItem_GetSummaryInfo"(p_ConfigurationId uuid)
RETURNS TABLE ("TotalCount" integer, "MigrateCount" integer) AS $$
    SELECT count(*)::integer, (count(*) FILTER (WHERE "Migrate"))::integer FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = p_ConfigurationId;
$$ LANGUAGE sql;

-- Start of a migration (ProgressController.StartMigration -> MigrationItemRepositoryPostgre.AnyItemsHasSelectedDriveOption): an item to migrate with its drive.
CREATE OR REPLACE FUNCTION "MigrationItem_AnyItemHasSelectedDriveOption"(p_ConfigurationId uuid)
RETURNS boolean AS $$
    SELECT EXISTS (SELECT 1 FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = p_ConfigurationId AND "Migrate" AND "Drive");
$$ LANGUAGE sql;

-- Files kept with a platform connection (PlatformConnectionFileRepositoryPostgre; PlatformConnectionFilesManager.SynchronizeConnectionFilesToTest,
-- which EmailNotificationsMonitor.PrepareConfiguration calls for the destination connection).
CREATE TABLE IF NOT EXISTS "PlatformConnectionFiles" (
    "Id" serial PRIMARY KEY,
    "ConnectionId" integer NOT NULL REFERENCES "PlatformConnections" ("Id") ON DELETE CASCADE,
    "Name" text NULL,
    "SettingPropertyName" text NULL,
    "Data" bytea NULL
);

-- A null argument does not filter.
CREATE OR REPLACE FUNCTION "GetPlatformConnectionFiles"(p_Id integer, p_ConnectionId integer)
RETURNS SETOF "PlatformConnectionFiles" AS $$
    SELECT * FROM "PlatformConnectionFiles"
    WHERE (p_Id IS NULL OR "Id" = p_Id) AND (p_ConnectionId IS NULL OR "ConnectionId" = p_ConnectionId)
    ORDER BY "Id";
$$ LANGUAGE sql;

-- The file of a platform connection (PlatformConnectionFileRepositoryPostgre.Insert, Update, Delete).
CREATE OR REPLACE FUNCTION "InsertPlatformConnectionFile"(p_ConnectionId integer, p_Name text, p_SettingPropertyName text, p_Data bytea)
RETURNS void AS $$
    INSERT INTO "PlatformConnectionFiles" ("ConnectionId", "Name", "SettingPropertyName", "Data")
    VALUES (p_ConnectionId, p_Name, p_SettingPropertyName, p_Data);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdatePlatformConnectionFile"(p_Id integer, p_ConnectionId integer, p_Name text, p_SettingPropertyName text, p_Data bytea)
RETURNS void AS $$
    UPDATE "PlatformConnectionFiles" SET "ConnectionId" = p_ConnectionId, "Name" = p_Name, "SettingPropertyName" = p_SettingPropertyName, "Data" = p_Data
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeletePlatformConnectionFile"(p_Id integer)
RETURNS void AS $$
    DELETE FROM "PlatformConnectionFiles" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- The notifications a portal user has marked as viewed (NotificationRepositoryPostgre.SetNotificationsAsViewed); the user's list leaves them out.
CREATE TABLE IF NOT EXISTS "NotificationViews" (
    "NotificationId" bigint NOT NULL REFERENCES "Notifications" ("Id") ON DELETE CASCADE,
    "UserId" uuid NOT NULL,
    PRIMARY KEY ("NotificationId", "UserId")
);

-- A user's notifications not yet viewed and not expired, oldest first (NotificationRepositoryPostgre.GetNotifications; the portal's
-- NotificationController.GetNotifications). An empty meta type list and null arguments do not filter.
CREATE OR REPLACE FUNCTION "GetNotifications"(p_MetaTypes "Array"[], p_MinNotificationIdExclusive bigint, p_UserId uuid, p_ProjectId uuid,
    p_ConfigurationId uuid, p_DateFrom timestamptz, p_DateTo timestamptz, p_StartIndex integer, p_MaxCount integer)
RETURNS SETOF "Notifications" AS $$
    SELECT n.* FROM "Notifications" n
    WHERE n."UserId" = p_UserId
      AND NOT EXISTS (SELECT 1 FROM "NotificationViews" v WHERE v."NotificationId" = n."Id" AND v."UserId" = p_UserId)
      AND (COALESCE(cardinality(p_MetaTypes), 0) = 0 OR n."MetaType" IN (SELECT m."Id" FROM unnest(p_MetaTypes) m))
      AND (p_MinNotificationIdExclusive IS NULL OR n."Id" > p_MinNotificationIdExclusive)
      AND (p_ProjectId IS NULL OR n."ProjectId" = p_ProjectId)
      AND (p_ConfigurationId IS NULL OR n."ConfigurationId" = p_ConfigurationId)
      AND (p_DateFrom IS NULL OR n."Date" >= p_DateFrom) AND (p_DateTo IS NULL OR n."Date" <= p_DateTo)
      AND (n."ExpirationDate" IS NULL OR n."ExpirationDate" >= now())
    ORDER BY n."Id"
    OFFSET GREATEST(COALESCE(p_StartIndex, 0), 0) LIMIT p_MaxCount;
$$ LANGUAGE sql;

-- Marks notifications as viewed by a user (NotificationRepositoryPostgre.SetNotificationsAsViewed; NotificationController.SetAsViewed).
CREATE OR REPLACE FUNCTION "SetNotificationAsViewed"(p_UserId uuid, p_NotificationIds "ArrayLong"[])
RETURNS void AS $$
    INSERT INTO "NotificationViews" ("NotificationId", "UserId")
    SELECT n."Id", p_UserId FROM "Notifications" n WHERE n."Id" IN (SELECT a."Id" FROM unnest(p_NotificationIds) a)
    ON CONFLICT DO NOTHING;
$$ LANGUAGE sql;

-- The date of a user's oldest notification, null when there is none (NotificationRepositoryPostgre.GetNotificationMinDate).
CREATE OR REPLACE FUNCTION "GetNotificationMinDate"(p_UserId uuid)
RETURNS timestamptz AS $$
    SELECT MIN("Date") FROM "Notifications" WHERE "UserId" = p_UserId;
$$ LANGUAGE sql;

-- How many notifications a user has not viewed yet (NotificationRepositoryPostgre.GetNotificationsTotalCount).
CREATE OR REPLACE FUNCTION "GetNotificationsTotalCount"(p_UserId uuid)
RETURNS bigint AS $$
    SELECT COUNT(*) FROM "Notifications" n
    WHERE n."UserId" = p_UserId AND NOT EXISTS (SELECT 1 FROM "NotificationViews" v WHERE v."NotificationId" = n."Id" AND v."UserId" = p_UserId);
$$ LANGUAGE sql;

-- Configurations, projects and connections

-- Customers (CustomerRepositoryPostgre; the portal's sign-in reads the customer of the user, GetById).
CREATE TABLE IF NOT EXISTS "Customers" (
    "Id" uuid PRIMARY KEY,
    "Name" text NULL,
    "Email" text NULL,
    "Address" text NULL,
    "Phone" text NULL,
    "CloudLoggingUrl" text NULL
);

CREATE OR REPLACE FUNCTION "GetCustomers"(p_Id uuid)
RETURNS SETOF "Customers" AS $$
    SELECT * FROM "Customers" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetCustomers"()
RETURNS SETOF "Customers" AS $$
    SELECT * FROM "Customers" ORDER BY "Name";
$$ LANGUAGE sql;

-- CustomerRepositoryPostgre.Update (the tools service's centralised logging switch).
CREATE OR REPLACE FUNCTION "UpdateCustomer"(p_Id uuid, p_Name text, p_Email text, p_Address text, p_Phone text, p_CloudLoggingUrl text)
RETURNS void AS $$
    UPDATE "Customers" SET "Name" = p_Name, "Email" = p_Email, "Address" = p_Address, "Phone" = p_Phone, "CloudLoggingUrl" = p_CloudLoggingUrl
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- CustomerRepositoryPostgre.Insert (the installer's first customer, 073 WebUserCreator).
CREATE OR REPLACE FUNCTION "InsertCustomer"(p_Id uuid, p_Name text, p_Email text, p_Address text, p_Phone text, p_CloudLoggingUrl text)
RETURNS void AS $$
    INSERT INTO "Customers" ("Id", "Name", "Email", "Address", "Phone", "CloudLoggingUrl")
    VALUES (p_Id, p_Name, p_Email, p_Address, p_Phone, p_CloudLoggingUrl);
$$ LANGUAGE sql;

-- CustomerRepositoryPostgre.DeleteCloudLoggingConnectionsByProjectId (RemoteConnectionsController): the customer without its cloud logging URL.
CREATE OR REPLACE FUNCTION "DeleteCloudLoggingConnectionByCustomerId"(p_CustomerId uuid)
RETURNS SETOF "Customers" AS $$
    UPDATE "Customers" SET "CloudLoggingUrl" = NULL WHERE "Id" = p_CustomerId RETURNING *;
$$ LANGUAGE sql;

-- The archived runs of a configuration (ArchiveEntry; the archive pages write and read them): counted by the configuration lists below.
CREATE TABLE IF NOT EXISTS "Archive" (
    "Id" serial PRIMARY KEY,
    "ConfigurationId" uuid NOT NULL,
    "StartDate" timestamptz NOT NULL,
    "CompletedDate" timestamptz NULL,
    "SourcePlatform" text NULL,
    "DestinationPlatform" text NULL,
    "DestinationDomain" text NULL,
    "SerializedArchiveSummaryData" text NULL,
    "EditableLabel" text NULL,
    "ItemResultsArchived" boolean NOT NULL DEFAULT false
);

-- The batch page's column choice of a configuration, a bit set (ConnectionBatchesController Update/GetBatchColumnPreferences).
ALTER TABLE "Configurations" ADD COLUMN IF NOT EXISTS "BatchColumnPreferences" integer NOT NULL DEFAULT 0;

-- ProjectsController's configuration lists (GetHierarchyConfigurations, GetParentConfigurationWithChilds): a configuration
-- with the number of its archived runs ("IsNew" while it has none).
CREATE OR REPLACE FUNCTION "ConfigurationsWithArchive"(p_Ids uuid[])
RETURNS TABLE ("Id" uuid, "ProjectId" uuid, "Name" text, "Description" text, "Configuration" text, "ParentId" uuid, "SourceConnectionId" integer,
    "DestinationConnectionId" integer, "MigrationPhase" smallint, "MigrationItemsBatchType" smallint, "ConfigurationType" integer, "Status" text,
    "Tags" text, "UpgradeState" integer, "Domain" text, "CreatedBy" uuid, "CreatedOn" timestamptz, "ChangedBy" uuid, "ChangedOn" timestamptz,
    "Archive" integer, "IsNew" boolean) AS $$
    SELECT c."Id", c."ProjectId", c."Name", c."Description", c."Configuration", c."ParentId", c."SourceConnectionId", c."DestinationConnectionId",
        c."MigrationPhase", c."MigrationItemsBatchType", c."ConfigurationType", c."Status", c."Tags", c."UpgradeState", c."Domain",
        c."CreatedBy", c."CreatedOn", c."ChangedBy", c."ChangedOn", a.n, a.n = 0
    FROM "Configurations" c
    CROSS JOIN LATERAL (SELECT COUNT(*)::integer AS n FROM "Archive" r WHERE r."ConfigurationId" = c."Id") a
    WHERE c."Id" = ANY (p_Ids)
    ORDER BY c."CreatedOn";
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetHierarchyConfigurations: the project's top configurations (ref1), their batches (ref2) and
-- the schedules of both (ref3); domain scan and deleted configurations are left out.
CREATE OR REPLACE PROCEDURE "GetHierarchyConfigurations"("p_ProjectId" uuid, INOUT ref1 refcursor, INOUT ref2 refcursor, INOUT ref3 refcursor)
AS $$
DECLARE
    ids uuid[] := ARRAY(SELECT "Id" FROM "Configurations" WHERE "ProjectId" = "p_ProjectId" AND NOT "IsDeleted" AND NOT "IsDomainEnvScan");
BEGIN
    ref1 := 'GetHierarchyConfigurations_ref1';
    OPEN ref1 FOR SELECT * FROM "ConfigurationsWithArchive"(ARRAY(SELECT "Id" FROM "Configurations" WHERE "Id" = ANY (ids) AND "ParentId" IS NULL));
    ref2 := 'GetHierarchyConfigurations_ref2';
    OPEN ref2 FOR SELECT * FROM "ConfigurationsWithArchive"(ARRAY(SELECT "Id" FROM "Configurations" WHERE "Id" = ANY (ids) AND "ParentId" IS NOT NULL));
    ref3 := 'GetHierarchyConfigurations_ref3';
    OPEN ref3 FOR SELECT "ConfigurationId", "ScheduleType", "Data" FROM "MigrationScheduling" WHERE "ConfigurationId" = ANY (ids);
END;
$$ LANGUAGE plpgsql;

-- ConfigurationRepositoryPostgre.GetParentConfigurationWithChilds: the configuration and its batches (ref1) with their schedules (ref2).
CREATE OR REPLACE PROCEDURE "GetParentConfigurationWithChilds"("p_ConfigurationId" uuid, INOUT ref1 refcursor, INOUT ref2 refcursor)
AS $$
DECLARE
    ids uuid[] := ARRAY(SELECT "Id" FROM "Configurations" WHERE ("Id" = "p_ConfigurationId" OR "ParentId" = "p_ConfigurationId") AND NOT "IsDeleted");
BEGIN
    ref1 := 'GetParentConfigurationWithChilds_ref1';
    OPEN ref1 FOR SELECT * FROM "ConfigurationsWithArchive"(ids);
    ref2 := 'GetParentConfigurationWithChilds_ref2';
    OPEN ref2 FOR SELECT "ConfigurationId", "ScheduleType", "Data" FROM "MigrationScheduling" WHERE "ConfigurationId" = ANY (ids);
END;
$$ LANGUAGE plpgsql;

-- ConfigurationRepositoryPostgre.GetPaged (automation API's migration list): page p_PageNumber (from 1) in ref1, the count in ref2.
CREATE OR REPLACE PROCEDURE "GetPagedConfigurations"("p_PageNumber" integer, "p_PageSize" integer, INOUT ref1 refcursor, INOUT ref2 refcursor)
AS $$
BEGIN
    ref1 := 'GetPagedConfigurations_ref1';
    OPEN ref1 FOR
        SELECT * FROM "Configurations" WHERE NOT "IsDeleted" ORDER BY "CreatedOn", "Id"
        LIMIT GREATEST("p_PageSize", 0) OFFSET GREATEST("p_PageNumber" - 1, 0) * GREATEST("p_PageSize", 0);
    ref2 := 'GetPagedConfigurations_ref2';
    OPEN ref2 FOR SELECT COUNT(*)::integer FROM "Configurations" WHERE NOT "IsDeleted";
END;
$$ LANGUAGE plpgsql;

-- ConfigurationRepositoryPostgre.DeleteParentConfigurationWithAllRelatedData (the projects page, the automation API): the
-- configuration and its batches with what is kept for them (items, files and schedules go with the rows).
CREATE OR REPLACE FUNCTION "DeleteParentConfigurationWithAllRelatedData"(p_id uuid, p_configurationType integer)
RETURNS void AS $$
    DELETE FROM "Archive" WHERE "ConfigurationId" IN (SELECT "Id" FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id);
    DELETE FROM "ConfigurationReports" WHERE "ConfigurationId" IN (SELECT "Id" FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id);
    DELETE FROM "EnvironmentScans" WHERE "ConfigurationId" IN (SELECT "Id" FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id);
    DELETE FROM "MigrationReadinessProgress" WHERE "ConfigurationId" IN (SELECT "Id" FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id);
    DELETE FROM "MigrationReadiness" WHERE "ConfigurationId" IN (SELECT "Id" FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id);
    DELETE FROM "Configurations" WHERE "Id" = p_id OR "ParentId" = p_id;
$$ LANGUAGE sql;

-- The items of a configuration copied into another (the two batch copies below); p_Ids null copies them all.
CREATE OR REPLACE FUNCTION "CopyConfigurationMigrationItems"(p_FromId uuid, p_ToId uuid, p_Ids integer[], p_UserId uuid, p_Ts timestamptz)
RETURNS void AS $$
    INSERT INTO "ConfigurationMigrationItems" ("IdField", "ConfigurationId", "Migrate", "ExportName", "Name", "Description", "ImportName", "Priority",
        "Password", "DocumentsPath", "DocumentsDestinationPath", "ArchivePath", "Mail", "Contacts", "Tasks", "Drive", "Channels", "Calendar", "Sites",
        "Notes", "ObjectRef", "ImportObjectRef", "LinksParser", "ExportType", "ImportType", "ChangedBy", "ChangeTime")
    SELECT "IdField", p_ToId, "Migrate", "ExportName", "Name", "Description", "ImportName", "Priority",
        "Password", "DocumentsPath", "DocumentsDestinationPath", "ArchivePath", "Mail", "Contacts", "Tasks", "Drive", "Channels", "Calendar", "Sites",
        "Notes", "ObjectRef", "ImportObjectRef", "LinksParser", "ExportType", "ImportType", p_UserId, p_Ts
    FROM "ConfigurationMigrationItems"
    WHERE "ConfigurationId" = p_FromId AND (p_Ids IS NULL OR "Id" = ANY (p_Ids))
    ORDER BY "Id";
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.CopyMigrationItemsToNewBatchConfiguration (UsersController.CreateBatchConfiguration): a new batch
-- under the configuration, with its settings and the chosen items; returns the new id.
CREATE OR REPLACE FUNCTION "CopyMigrationItemsToNewBatchConfiguration"(p_Id uuid, p_ConfigurationId uuid, p_Name text, p_Ids "Array"[],
    p_BatchConfigurationType integer, p_CreatedDate timestamptz, p_CreatedBy uuid, p_UpdateDate timestamptz, p_UpdatedBy uuid, p_Tags text)
RETURNS uuid AS $$
    INSERT INTO "Configurations" ("Id", "ProjectId", "Name", "Description", "Configuration", "ParentId", "SourceConnectionId", "DestinationConnectionId",
        "MigrationPhase", "MigrationItemsBatchType", "ConfigurationType", "Status", "Tags", "Domain", "CreatedBy", "CreatedOn", "ChangedBy", "ChangedOn")
    SELECT p_Id, "ProjectId", p_Name, "Description", "Configuration", p_ConfigurationId, "SourceConnectionId", "DestinationConnectionId",
        "MigrationPhase", p_BatchConfigurationType, "ConfigurationType", 'Created', p_Tags, "Domain", p_CreatedBy, p_CreatedDate, p_UpdatedBy, p_UpdateDate
    FROM "Configurations" WHERE "Id" = p_ConfigurationId;
    SELECT "CopyConfigurationMigrationItems"(p_ConfigurationId, p_Id, ARRAY(SELECT a."Id" FROM unnest(p_Ids) a), p_CreatedBy, p_CreatedDate);
    SELECT "Id" FROM "Configurations" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.CopyBatchConfiguration (ConnectionBatchesController.CopyBatchConfiguration): a new batch beside the
-- given one, with its settings and, when asked, its items; returns the new id.
CREATE OR REPLACE FUNCTION "CopyBatchConfiguration"(p_Id uuid, p_ConfigurationId uuid, p_Name text, p_CopyImportItems boolean,
    p_CreatedDate timestamptz, p_CreatedBy uuid, p_UpdateDate timestamptz, p_UpdatedBy uuid, p_Tags text)
RETURNS uuid AS $$
    INSERT INTO "Configurations" ("Id", "ProjectId", "Name", "Description", "Configuration", "ParentId", "SourceConnectionId", "DestinationConnectionId",
        "MigrationPhase", "MigrationItemsBatchType", "ConfigurationType", "Status", "Tags", "Domain", "CreatedBy", "CreatedOn", "ChangedBy", "ChangedOn")
    SELECT p_Id, "ProjectId", p_Name, "Description", "Configuration", "ParentId", "SourceConnectionId", "DestinationConnectionId",
        "MigrationPhase", "MigrationItemsBatchType", "ConfigurationType", 'Created', p_Tags, "Domain", p_CreatedBy, p_CreatedDate, p_UpdatedBy, p_UpdateDate
    FROM "Configurations" WHERE "Id" = p_ConfigurationId;
    SELECT "CopyConfigurationMigrationItems"(p_ConfigurationId, p_Id, NULL, p_CreatedBy, p_CreatedDate) WHERE p_CopyImportItems;
    SELECT "Id" FROM "Configurations" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetDomainScanConfigurationId (EnvironmentScanController.InitializeDomainScanLevel): the domain scan
-- configuration of the project's source connection, null when there is none.
CREATE OR REPLACE FUNCTION "GetDomainScanConfigurationId"(p_ProjectId uuid, p_SourceConnectionId integer)
RETURNS uuid AS $$
    SELECT "Id" FROM "Configurations"
    WHERE "ProjectId" = p_ProjectId AND "SourceConnectionId" = p_SourceConnectionId AND "IsDomainEnvScan" AND NOT "IsDeleted"
    ORDER BY "CreatedOn" LIMIT 1;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetOrCreateDomainScanConfig: that configuration, made from the given one where there is none.
CREATE OR REPLACE FUNCTION "GetOrCreateDomainScanConfiguration"(p_Id uuid, p_ProjectId uuid, p_Name text, p_Description text, p_CreatedDate timestamptz,
    p_CreatedBy uuid, p_Configuration text, p_UpdateDate timestamptz, p_UpdatedBy uuid, p_ParentId uuid, p_SourceConnectionId integer,
    p_DestinationConnectionId integer, p_MigrationPhase smallint, p_MigrationItemsBatchType smallint, p_Status text, p_Tags text,
    p_IsDomainEnvScan boolean, p_UpgradeState integer)
RETURNS uuid AS $$
    SELECT COALESCE("GetDomainScanConfigurationId"(p_ProjectId, p_SourceConnectionId),
        "InsertConfiguration"(p_Id, p_ProjectId, p_Name, p_Description, p_CreatedDate, p_CreatedBy, p_Configuration, p_UpdateDate, p_UpdatedBy,
            p_ParentId, p_SourceConnectionId, p_DestinationConnectionId, p_MigrationPhase, p_MigrationItemsBatchType, p_Status, p_Tags, true, p_UpgradeState));
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetConfigsByConnectionId (ConnectionsManagementController.GetBatchConfigurationsForConnection): the
-- batches that use the connection (a connection id is on one side only, so either side is matched).
CREATE OR REPLACE FUNCTION "GetConfigsByConnectionId"(p_ConnectionId integer, p_ConnectionType smallint)
RETURNS TABLE ("Id" uuid, "Name" text) AS $$
    SELECT "Id", "Name" FROM "Configurations"
    WHERE ("SourceConnectionId" = p_ConnectionId OR "DestinationConnectionId" = p_ConnectionId) AND NOT "IsDeleted" AND NOT "IsDomainEnvScan"
    ORDER BY "Name";
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.UpdateConnectionsIds and MarkConfigurationAsUpgraded (ConfigurationToConnectionHelper: a configuration
-- that waits for its connections has UpgradeState 1; it gets them and is then marked upgraded, 2).
CREATE OR REPLACE FUNCTION "UpdateConfigurationConnectionsIds"(p_Id uuid, p_SourceConnectionId integer, p_DestinationConnectionId integer)
RETURNS void AS $$
    UPDATE "Configurations" SET "SourceConnectionId" = p_SourceConnectionId, "DestinationConnectionId" = p_DestinationConnectionId WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MarkConfigurationAsUpgraded"(p_configurationId uuid)
RETURNS void AS $$
    UPDATE "Configurations" SET "UpgradeState" = 2 WHERE "Id" = p_configurationId;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.UpdateBatchColumnPreferences / GetBatchColumnPreferences.
CREATE OR REPLACE FUNCTION "UpdateBatchColumnPrefsConfiguration"(p_Id uuid, p_BatchColumnPreferences integer)
RETURNS void AS $$
    UPDATE "Configurations" SET "BatchColumnPreferences" = p_BatchColumnPreferences WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetBatchColumnPrefsConfiguration"(p_configurationId uuid)
RETURNS integer AS $$
    SELECT "BatchColumnPreferences" FROM "Configurations" WHERE "Id" = p_configurationId;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.UpdateConfigurationTags and GetAllExistingProjectConfigurationTags (the batch page's tags, comma-separated).
CREATE OR REPLACE FUNCTION "UpdateConfigurationTags"(p_Id uuid, p_Tags text)
RETURNS void AS $$
    UPDATE "Configurations" SET "Tags" = p_Tags WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetAllExistingProjectConfigurationTags"(p_ProjectId uuid, p_SourceConnectionId integer)
RETURNS SETOF text AS $$
    SELECT DISTINCT "Tags" FROM "Configurations"
    WHERE "ProjectId" = p_ProjectId AND "SourceConnectionId" = p_SourceConnectionId AND NOT "IsDeleted" AND COALESCE("Tags", '') <> '';
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetProjectConnectionBatchWizardEntry (ConnectionBatchesController): the batch with its project and connections.
CREATE OR REPLACE FUNCTION "GetProjectConnectionBatchForWizard"(p_configurationId uuid)
RETURNS TABLE ("ProjectId" uuid, "SourceConnectionId" integer, "DestinationConnectionId" integer, "ProjectName" text, "SourceConnectionName" text,
    "DestinationConnectionName" text, "BatchName" text, "MigrationItemsBatchType" integer, "SourcePlatform" integer, "DestinationPlatform" integer,
    "SourceDomain" text, "DestinationDomain" text, "SourceTestStatus" integer, "DestinationTestStatus" integer) AS $$
    SELECT c."ProjectId", c."SourceConnectionId", c."DestinationConnectionId", COALESCE(p."Name", p."Domain"), s."Name", d."Name", c."Name",
        COALESCE(c."MigrationItemsBatchType", 0)::integer, s."Platform", d."Platform", s."Domain", d."Domain", s."TestStatus", d."TestStatus"
    FROM "Configurations" c JOIN "Projects" p ON p."Id" = c."ProjectId"
    LEFT JOIN "PlatformConnections" s ON s."Id" = c."SourceConnectionId"
    LEFT JOIN "PlatformConnections" d ON d."Id" = c."DestinationConnectionId"
    WHERE c."Id" = p_configurationId;
$$ LANGUAGE sql;

-- ConfigurationRepositoryPostgre.GetParentConfigurationName (the secondary's cloud trace, CloudStorageTraceFilesWatcher).
CREATE OR REPLACE FUNCTION "GetParentConfigurationName"(p_configurationId uuid)
RETURNS text AS $$
    SELECT pc."Name" FROM "Configurations" c JOIN "Configurations" pc ON pc."Id" = c."ParentId" WHERE c."Id" = p_configurationId;
$$ LANGUAGE sql;

-- Files of a configuration (ConfigurationFileRepositoryPostgre Insert, Update, Delete, GetConfigurationFile; the batch copies copy them).
-- Insert returns the new id; the configuration's change time follows unless skipped.
CREATE OR REPLACE FUNCTION "InsertConfigurationFile"(p_ConfigurationId uuid, p_Name text, p_Data bytea, p_UserId uuid, p_EntryDate timestamptz,
    p_SkipUpdateConfigurationFields boolean DEFAULT false)
RETURNS integer AS $$
    UPDATE "Configurations" SET "ChangedOn" = p_EntryDate, "ChangedBy" = p_UserId WHERE "Id" = p_ConfigurationId AND NOT COALESCE(p_SkipUpdateConfigurationFields, false);
    INSERT INTO "ConfigurationFiles" ("ConfigurationId", "Name", "Data") VALUES (p_ConfigurationId, p_Name, p_Data) RETURNING "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateConfigurationFile"(p_Id integer, p_ConfigurationId uuid, p_Name text, p_Data bytea, p_UserId uuid, p_EntryDate timestamptz)
RETURNS void AS $$
    UPDATE "ConfigurationFiles" SET "ConfigurationId" = p_ConfigurationId, "Name" = p_Name, "Data" = p_Data WHERE "Id" = p_Id;
    UPDATE "Configurations" SET "ChangedOn" = p_EntryDate, "ChangedBy" = p_UserId WHERE "Id" = p_ConfigurationId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "DeleteConfigurationFile"(p_UserId uuid, p_EntryDate timestamptz, p_Id integer)
RETURNS void AS $$
    UPDATE "Configurations" SET "ChangedOn" = p_EntryDate, "ChangedBy" = p_UserId
    WHERE "Id" = (SELECT "ConfigurationId" FROM "ConfigurationFiles" WHERE "Id" = p_Id);
    DELETE FROM "ConfigurationFiles" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetConfigurationFile"(p_ConfigurationId uuid, p_Name text)
RETURNS SETOF "ConfigurationFiles" AS $$
    SELECT * FROM "ConfigurationFiles" WHERE "ConfigurationId" = p_ConfigurationId AND "Name" = p_Name ORDER BY "Id" LIMIT 1;
$$ LANGUAGE sql;

-- ProjectRepositoryPostgre.UpdateIncompleteProjectData (ConnectionsProjectController) and SetEstimate (DomainStatisticsController,
-- the environment scan service).
CREATE OR REPLACE FUNCTION "UpdateIncompleteProjectData"(p_ProjectId uuid, p_JsonData text)
RETURNS void AS $$
    UPDATE "Projects" SET "Data" = p_JsonData WHERE "Id" = p_ProjectId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "SetProjectSizeToEstimate"(p_ResourceId uuid, p_SizeToEstimate double precision)
RETURNS void AS $$
    UPDATE "Projects" SET "SizeToEstimate" = p_SizeToEstimate WHERE "Id" = p_ResourceId;
$$ LANGUAGE sql;

-- ProjectRepositoryPostgre.GetProjectsByCustomerIdWithConfigurations (RemoteConnectionsController): the customer's projects that hold a configuration.
CREATE OR REPLACE FUNCTION "GetProjectsWithConfigurations"(p_CustomerID uuid)
RETURNS SETOF "Projects" AS $$
    SELECT * FROM "Projects" p
    WHERE p."CustomerId" = p_CustomerID AND EXISTS (SELECT 1 FROM "Configurations" c WHERE c."ProjectId" = p."Id" AND NOT c."IsDeleted")
    ORDER BY p."CreatedOn";
$$ LANGUAGE sql;

-- ProjectConnectionRepositoryPostgre.GetProjectConnectionOverviewData (the batches page, the licence page): one row per batch of
-- each of the project's connection pairs (a pair without batches gives one row without a batch).
CREATE OR REPLACE FUNCTION "GetProjectConnectionBatchesOverview"(p_ProjectId uuid, p_CustomerId uuid)
RETURNS TABLE ("ProjectConnectionId" integer, "ProjectId" uuid, "ProjectName" text, "ConfigurationId" uuid, "MigrationPhase" integer,
    "BatchName" text, "CreatedOn" timestamptz, "MainBatchType" integer, "SourceDomain" text, "SourceName" text, "SourceConnectionId" integer,
    "SourcePlatformId" integer, "DestinationDomain" text, "DestinationName" text, "DestinationConnectionId" integer, "DestinationPlatformId" integer,
    "LicenseKey" text, "Tags" text, "BatchTypes" text, "Status" text, "Archive" integer) AS $$
    SELECT pc."Id", p."Id", COALESCE(p."Name", p."Domain"), c."Id", c."MigrationPhase"::integer,
        c."Name", c."CreatedOn", c."MigrationItemsBatchType"::integer, s."Domain", s."Name", s."Id",
        s."Platform", d."Domain", d."Name", d."Id", d."Platform",
        COALESCE(l."LicenseKey", ''), c."Tags", c."MigrationItemsBatchType"::text, c."Status",
        (SELECT COUNT(*)::integer FROM "Archive" a WHERE a."ConfigurationId" = c."Id")
    FROM "ProjectConnections" pc
    JOIN "Projects" p ON p."Id" = pc."ProjectId"
    LEFT JOIN "PlatformConnections" s ON s."Id" = pc."SourceConnectionId"
    LEFT JOIN "PlatformConnections" d ON d."Id" = pc."DestinationConnectionId"
    LEFT JOIN "ProjectLicenses" l ON l."ProjectId" = p."Id"
    LEFT JOIN "Configurations" c ON c."ProjectId" = p."Id" AND c."SourceConnectionId" = pc."SourceConnectionId"
        AND c."DestinationConnectionId" = pc."DestinationConnectionId" AND NOT c."IsDeleted" AND NOT c."IsDomainEnvScan"
    WHERE p."Id" = p_ProjectId AND p."CustomerId" = p_CustomerId
    ORDER BY pc."Id", c."CreatedOn";
$$ LANGUAGE sql;

-- ProjectConnectionRepositoryPostgre.GetById/GetAll (ConnectionBatchesController.RemoveProjectConnection, ConfigurationToConnectionHelper).
CREATE OR REPLACE FUNCTION "GetProjectConnections"(p_Id integer)
RETURNS SETOF "ProjectConnections" AS $$
    SELECT * FROM "ProjectConnections" WHERE "Id" = p_Id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetProjectConnections"()
RETURNS SETOF "ProjectConnections" AS $$
    SELECT * FROM "ProjectConnections" ORDER BY "Id";
$$ LANGUAGE sql;

-- ProjectConnectionRepositoryPostgre.Delete (ConnectionBatchesController.RemoveProjectConnection; the service's clean-up of a project
-- deleted from the archive, ProjectCleanup, after its configurations): a pair that batches still use is refused.
CREATE OR REPLACE FUNCTION "DeleteProjectConnection"(p_Id integer)
RETURNS void AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM "ProjectConnections" pc JOIN "Configurations" c ON c."ProjectId" = pc."ProjectId"
               AND c."SourceConnectionId" = pc."SourceConnectionId" AND c."DestinationConnectionId" = pc."DestinationConnectionId"
               WHERE pc."Id" = p_Id) THEN
        RAISE EXCEPTION 'The project connection % is used by batches', p_Id;
    END IF;
    DELETE FROM "ProjectConnections" WHERE "Id" = p_Id;
END;
$$ LANGUAGE plpgsql;

-- MigrationItemRepositoryPostgre.ValidateItems (the configuration check of the projects and batch pages): whether an item is to be
-- migrated (ref1), the import names that several items to migrate share (ref2) and those of them whose items differ in type (ref3).
CREATE OR REPLACE PROCEDURE "MigrationItems_Validate"("p_ConfigurationId" uuid, INOUT ref1 refcursor, INOUT ref2 refcursor, INOUT ref3 refcursor)
AS $$
BEGIN
    ref1 := 'MigrationItems_Validate_ref1';
    OPEN ref1 FOR SELECT EXISTS (SELECT 1 FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = "p_ConfigurationId" AND "Migrate");
    ref2 := 'MigrationItems_Validate_ref2';
    OPEN ref2 FOR SELECT "ImportName" FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = "p_ConfigurationId" AND "Migrate"
        GROUP BY "ImportName" HAVING COUNT(*) > 1 ORDER BY 1;
    ref3 := 'MigrationItems_Validate_ref3';
    OPEN ref3 FOR SELECT "ImportName" FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = "p_ConfigurationId" AND "Migrate"
        GROUP BY "ImportName" HAVING COUNT(DISTINCT ("ExportType", "ImportType")) > 1 ORDER BY 1;
END;
$$ LANGUAGE plpgsql;

-- MigrationItemRepositoryPostgre.SetPriority (users and batch pages): one item's priority.
CREATE OR REPLACE FUNCTION "MigrationItem_ChangePriority"(p_ConfigurationId uuid, p_Id integer, p_IsPriority boolean, p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" SET "Priority" = p_IsPriority, "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    WHERE "ConfigurationId" = p_ConfigurationId AND "Id" = p_Id;
$$ LANGUAGE sql;

-- MigrationItemRepositoryPostgre.ChangeImportItemType (UsersController.MigrateItemPropertyChange): one kind of data (the lowercased
-- column name, e.g. "mail") chosen or not for the given items.
CREATE OR REPLACE FUNCTION "MigrationItem_ChangeMigrateItemTypeFlag"(p_ConfigurationId uuid, p_ArrayItems "Array"[], p_Selected boolean,
    p_UpdateTs timestamptz, p_UserId uuid, p_MigrationItemType text)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" SET
        "Mail" = CASE WHEN p_MigrationItemType = 'mail' THEN p_Selected ELSE "Mail" END,
        "Contacts" = CASE WHEN p_MigrationItemType = 'contacts' THEN p_Selected ELSE "Contacts" END,
        "Tasks" = CASE WHEN p_MigrationItemType = 'tasks' THEN p_Selected ELSE "Tasks" END,
        "Drive" = CASE WHEN p_MigrationItemType = 'drive' THEN p_Selected ELSE "Drive" END,
        "Channels" = CASE WHEN p_MigrationItemType = 'channels' THEN p_Selected ELSE "Channels" END,
        "Calendar" = CASE WHEN p_MigrationItemType = 'calendar' THEN p_Selected ELSE "Calendar" END,
        "Sites" = CASE WHEN p_MigrationItemType = 'sites' THEN p_Selected ELSE "Sites" END,
        "Notes" = CASE WHEN p_MigrationItemType = 'notes' THEN p_Selected ELSE "Notes" END,
        "LinksParser" = CASE WHEN p_MigrationItemType = 'linksparser' THEN p_Selected ELSE "LinksParser" END,
        "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    WHERE "ConfigurationId" = p_ConfigurationId AND "Id" IN (SELECT a."Id" FROM unnest(p_ArrayItems) a);
$$ LANGUAGE sql;

-- MigrationItemRepositoryPostgre.ChangeImportType (UserManager.MigrationTypeChange): the items' import type with the kinds of data that
-- type migrates (p_Flags, MigrationItemFlags: 1 mail, 2 calendar, 4 contacts, 8 drive, 16 notes, 32 sites, 64 tasks).
CREATE OR REPLACE FUNCTION "MigrationItem_ChangeImportType"(p_ConfigurationId uuid, p_ArrayItems "Array"[], p_ImportType integer, p_Flags integer,
    p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" SET "ImportType" = p_ImportType,
        "Mail" = p_Flags & 1 <> 0, "Calendar" = p_Flags & 2 <> 0, "Contacts" = p_Flags & 4 <> 0, "Drive" = p_Flags & 8 <> 0,
        "Notes" = p_Flags & 16 <> 0, "Sites" = p_Flags & 32 <> 0, "Tasks" = p_Flags & 64 <> 0,
        "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    WHERE "ConfigurationId" = p_ConfigurationId AND "Id" IN (SELECT a."Id" FROM unnest(p_ArrayItems) a);
$$ LANGUAGE sql;

-- MigrationItemRepositoryPostgre.DeleteMigrationItemsNotType (ConnectionBatchesController): the items of other export types go.
CREATE OR REPLACE FUNCTION "MigrationItem_DeleteWhereNotType"(p_ConfigurationId uuid, p_ExportType integer, p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    DELETE FROM "ConfigurationMigrationItems" WHERE "ConfigurationId" = p_ConfigurationId AND "ExportType" <> p_ExportType;
    UPDATE "Configurations" SET "ChangedOn" = p_UpdateTs, "ChangedBy" = p_UserId WHERE "Id" = p_ConfigurationId;
$$ LANGUAGE sql;

-- MigrationItemRepositoryPostgre.GetByIds (the automation API's item changes): the given items of the configuration.
CREATE OR REPLACE FUNCTION "GetConfigurationMigrationItemsByIds"(p_ConfigurationId uuid, p_ArrayItems "Array"[])
RETURNS SETOF "ConfigurationMigrationItems" AS $$
    SELECT * FROM "ConfigurationMigrationItems"
    WHERE "ConfigurationId" = p_ConfigurationId AND "Id" IN (SELECT a."Id" FROM unnest(p_ArrayItems) a)
    ORDER BY "Id";
$$ LANGUAGE sql;

-- MigrationItemRepositoryPostgre.InsertMigrationItems (ConfigurationCreatorHelper) and UpdateMigrationItems (MigrationApiController.UpdateItems):
-- the given items added, or the stored ones (by id) changed; MigrationItem_Update does both with the whole list.
CREATE OR REPLACE FUNCTION "MigrationItem_Insert"(p_ConfigurationId uuid, p_MigrationItems "MigrationItems"[], p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    INSERT INTO "ConfigurationMigrationItems" ("IdField", "ConfigurationId", "Migrate", "ExportName", "Name", "Description", "ImportName", "Priority",
        "Password", "DocumentsPath", "DocumentsDestinationPath", "ArchivePath", "Mail", "Contacts", "Tasks", "Drive", "Channels", "Calendar", "Sites",
        "Notes", "ObjectRef", "ImportObjectRef", "LinksParser", "ExportType", "ImportType", "ChangedBy", "ChangeTime")
    SELECT i."IdField", p_ConfigurationId, i."Migrate", i."ExportName", i."Name", i."Description", i."ImportName", i."Priority",
        COALESCE(i."Password", ''), i."DocumentsPath", i."DocumentsDestinationPath", i."ArchivePath", i."Mail", i."Contacts", i."Tasks", i."Drive",
        i."Channels", i."Calendar", i."Sites", i."Notes", i."ObjectRef", i."ImportObjectRef", i."LinksParser", i."ExportType", i."ImportType", p_UserId, p_UpdateTs
    FROM unnest(p_MigrationItems) i;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MigrationItem_Change"(p_ConfigurationId uuid, p_MigrationItems "MigrationItems"[], p_UpdateTs timestamptz, p_UserId uuid)
RETURNS void AS $$
    UPDATE "ConfigurationMigrationItems" m SET "IdField" = i."IdField", "Migrate" = i."Migrate", "ExportName" = i."ExportName", "Name" = i."Name",
        "Description" = i."Description", "ImportName" = i."ImportName", "Priority" = i."Priority", "Password" = COALESCE(i."Password", ''),
        "DocumentsPath" = i."DocumentsPath", "DocumentsDestinationPath" = i."DocumentsDestinationPath", "ArchivePath" = i."ArchivePath",
        "Mail" = i."Mail", "Contacts" = i."Contacts", "Tasks" = i."Tasks", "Drive" = i."Drive", "Channels" = i."Channels", "Calendar" = i."Calendar",
        "Sites" = i."Sites", "Notes" = i."Notes", "ObjectRef" = i."ObjectRef", "ImportObjectRef" = i."ImportObjectRef", "LinksParser" = i."LinksParser",
        "ExportType" = i."ExportType", "ImportType" = i."ImportType", "ChangedBy" = p_UserId, "ChangeTime" = p_UpdateTs
    FROM unnest(p_MigrationItems) i
    WHERE m."ConfigurationId" = p_ConfigurationId AND m."Id" = i."id";
$$ LANGUAGE sql;

-- Audit, statistics, notifications, uploads, processes and logs

-- The audit log (AuditRepositoryPostgre.Insert; AuditManager writes one row for every [AuditAction] action and every
-- audited error of the portal). InsertAudit returns the new row's id.
CREATE TABLE IF NOT EXISTS "Audit" (
    "Id" serial PRIMARY KEY,
    "CustomerId" uuid NULL,
    "UserId" uuid NULL,
    "Date" timestamptz NOT NULL DEFAULT (now()),
    "AuditType" integer NOT NULL,
    "Message" text NULL,
    "IpAddress" text NULL,
    "UserAgent" text NULL,
    "ErrorMessage" text NULL,
    "ErrorCallstack" text NULL,
    "Controller" text NULL,
    "Action" text NULL,
    "ActionParameters" text NULL,
    "AdditionalInfo" text NULL
);

CREATE OR REPLACE FUNCTION "InsertAudit"(p_CustomerId uuid, p_UserId uuid, p_Date timestamptz, p_AuditType integer, p_Message text,
    p_IpAddress text, p_UserAgent text, p_ErrorMessage text, p_ErrorCallstack text, p_Controller text, p_Action text,
    p_ActionParameters text, p_AdditionalInfo text)
RETURNS integer AS $$
    INSERT INTO "Audit" ("CustomerId", "UserId", "Date", "AuditType", "Message", "IpAddress", "UserAgent", "ErrorMessage", "ErrorCallstack",
        "Controller", "Action", "ActionParameters", "AdditionalInfo")
    VALUES (p_CustomerId, p_UserId, COALESCE(p_Date, now()), p_AuditType, p_Message, p_IpAddress, p_UserAgent, p_ErrorMessage, p_ErrorCallstack,
        p_Controller, p_Action, p_ActionParameters, p_AdditionalInfo)
    RETURNING "Id";
$$ LANGUAGE sql;

-- The finished runs of a configuration and their statistics (ArchiveStatisticMigrationRepositoryPostgre; the portal's
-- archive and history pages, its batch list and the automation API read them): one "Archive" row a run, its totals,
-- its users (and their source accounts), its parallel parts and its zipped results (MigrationResultRepositoryPostgre).
-- The statistics columns are those of the migration's own tables less the ones CreateArchive leaves out.
CREATE INDEX IF NOT EXISTS "IX_Archive_ConfigurationId" ON "Archive" ("ConfigurationId");

CREATE TABLE IF NOT EXISTS "TotalStatisticsArchive" (
    "ArchiveId" integer PRIMARY KEY,
    "AppointmentExportFailure" integer, "AppointmentExportSuccess" integer, "AppointmentImportFailure" integer,
    "AppointmentImportSuccess" integer, "ChatMessageExportFailure" integer, "ChatMessageExportSuccess" integer,
    "ChatMessageImportFailure" integer, "ChatMessageImportSuccess" integer, "ContactExportFailure" integer,
    "ContactExportSuccess" integer, "ContactImportFailure" integer, "ContactImportSuccess" integer,
    "DocumentExportFailure" integer, "DocumentExportSuccess" integer, "DocumentFolderExportFailure" integer,
    "DocumentFolderExportSuccess" integer, "DocumentFolderImportFailure" integer, "DocumentFolderImportSuccess" integer,
    "DocumentImportFailure" integer, "DocumentImportSuccess" integer, "EmailExportFailure" integer, "EmailExportSuccess" integer,
    "EmailImportFailure" integer, "EmailImportSuccess" integer, "FolderExportSuccess" integer, "FolderImportSuccess" integer,
    "GroupExportFailure" integer, "GroupExportSuccess" integer, "GroupImportFailure" integer, "GroupImportSuccess" integer,
    "GroupMemberExportFailure" integer, "GroupMemberExportSuccess" integer, "GroupMemberImportFailure" integer,
    "GroupMemberImportSuccess" integer, "LinkParserExportFailure" integer, "LinkParserExportSuccess" integer,
    "LinkParserImportFailure" integer, "LinkParserImportSuccess" integer, "NoteExportFailure" integer,
    "NoteExportSuccess" integer, "NoteImportFailure" integer, "NoteImportSuccess" integer, "OtherExportFailure" integer,
    "OtherExportSuccess" integer, "OtherImportFailure" integer, "OtherImportSuccess" integer,
    "SiteMetadataExportFailure" integer, "SiteMetadataExportSuccess" integer, "SiteMetadataImportFailure" integer,
    "SiteMetadataImportSuccess" integer, "TaskExportFailure" integer, "TaskExportSuccess" integer, "TaskImportFailure" integer,
    "TaskImportSuccess" integer, "SizeExported" bigint, "SizeImported" bigint, "UpdatedOn" timestamptz,
    "LinkParserStats" jsonb
);

CREATE TABLE IF NOT EXISTS "UserStatisticsArchive" (
    "ArchiveId" integer NOT NULL,
    "UserId" text, "UniqueId" text, "UserExportName" text, "SlaveId" text, "State" text, "Status" text,
    "MigrateItemsInParallel" boolean, "ContactSyncToken" text, "ExportStartTime" text, "ExportEndTime" text,
    "ExportDuration" text, "ImportStartTime" text, "ImportEndTime" text, "ImportDuration" text, "ExportWarning" integer,
    "ImportWarning" integer, "TotalImportWarnings" integer, "AppointmentExportFailure" integer,
    "AppointmentExportSuccess" integer, "AppointmentImportFailure" integer, "AppointmentImportSuccess" integer,
    "ChatMessageExportFailure" integer, "ChatMessageExportSuccess" integer, "ChatMessageImportFailure" integer,
    "ChatMessageImportSuccess" integer, "ContactExportFailure" integer, "ContactExportSuccess" integer,
    "ContactImportFailure" integer, "ContactImportSuccess" integer, "DocumentExportFailure" integer,
    "DocumentExportSuccess" integer, "DocumentFolderExportFailure" integer, "DocumentFolderExportSuccess" integer,
    "DocumentFolderImportFailure" integer, "DocumentFolderImportSuccess" integer, "DocumentImportFailure" integer,
    "DocumentImportSuccess" integer, "EmailExportFailure" integer, "EmailExportSuccess" integer, "EmailImportFailure" integer,
    "EmailImportSuccess" integer, "FolderExportFailure" integer, "FolderImportFailure" integer, "GroupExportFailure" integer,
    "GroupExportSuccess" integer, "GroupImportFailure" integer, "GroupImportSuccess" integer, "GroupMemberExportFailure" integer,
    "GroupMemberExportSuccess" integer, "GroupMemberImportFailure" integer, "GroupMemberImportSuccess" integer,
    "NoteExportFailure" integer, "NoteExportSuccess" integer, "NoteImportFailure" integer, "NoteImportSuccess" integer,
    "OtherExportFailure" integer, "OtherExportSuccess" integer, "OtherImportFailure" integer, "OtherImportSuccess" integer,
    "TaskExportFailure" integer, "TaskExportSuccess" integer, "TaskImportFailure" integer, "TaskImportSuccess" integer,
    "TotalExportFailure" integer, "TotalExportSuccess" integer, "TotalImportFailure" integer, "TotalImportSuccess" integer,
    "SizeImported" bigint, "LinkParserStats" jsonb
);
CREATE INDEX IF NOT EXISTS "IX_UserStatisticsArchive_ArchiveId" ON "UserStatisticsArchive" ("ArchiveId");

-- The source accounts of a user: the user's columns (CreateArchive leaves UniqueId, MigrateItemsInParallel and ContactSyncToken empty).
CREATE TABLE IF NOT EXISTS "MultipleSourceUserStatisticsArchive" (LIKE "UserStatisticsArchive");

CREATE TABLE IF NOT EXISTS "ParallelStatisticsArchive" (
    "ArchiveId" integer NOT NULL,
    "UserId" text, "SizeImported" bigint, "StartedOnUtc" text, "CompletedOnUtc" text, "ResultStatus" integer, "State" text, "Status" text,
    "ParallelMigrationType" integer, "TypesToMigrate" text, "TotalImportSuccess" integer, "TotalImportFailure" integer,
    "TotalExportSuccess" integer, "TotalExportFailure" integer
);

CREATE TABLE IF NOT EXISTS "MigrationResults" (
    "Id" serial PRIMARY KEY,
    "ArchiveId" integer NOT NULL,
    "Date" timestamptz NOT NULL,
    "Results" bytea NULL
);

-- ArchiveStatisticMigrationRepositoryPostgre.GetPaged (automation API's migration histories): page p_PageNumber (from 1) of the
-- configuration's runs, newest first, in ref1; their count in ref2.
CREATE OR REPLACE PROCEDURE "GetPagedArchives"("p_ConfigurationId" uuid, "p_PageNumber" integer, "p_PageSize" integer, INOUT ref1 refcursor, INOUT ref2 refcursor)
AS $$
BEGIN
    ref1 := 'GetPagedArchives_ref1';
    OPEN ref1 FOR
        SELECT * FROM "Archive" WHERE "ConfigurationId" = "p_ConfigurationId" ORDER BY "Id" DESC
        LIMIT GREATEST("p_PageSize", 0) OFFSET GREATEST("p_PageNumber" - 1, 0) * GREATEST("p_PageSize", 0);
    ref2 := 'GetPagedArchives_ref2';
    OPEN ref2 FOR SELECT COUNT(*)::integer FROM "Archive" WHERE "ConfigurationId" = "p_ConfigurationId";
END;
$$ LANGUAGE plpgsql;

-- ArchiveStatisticMigrationRepositoryPostgre.DeleteArchivesForConfiguration (the service's clean-up of a deleted project or batch):
-- every run of the configuration with its statistics and results.
CREATE OR REPLACE FUNCTION "DeleteArchivesForConfiguration"(p_ConfigurationId uuid)
RETURNS void AS $$
    DELETE FROM "TotalStatisticsArchive" WHERE "ArchiveId" IN (SELECT "Id" FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId);
    DELETE FROM "UserStatisticsArchive" WHERE "ArchiveId" IN (SELECT "Id" FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId);
    DELETE FROM "MultipleSourceUserStatisticsArchive" WHERE "ArchiveId" IN (SELECT "Id" FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId);
    DELETE FROM "ParallelStatisticsArchive" WHERE "ArchiveId" IN (SELECT "Id" FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId);
    DELETE FROM "MigrationResults" WHERE "ArchiveId" IN (SELECT "Id" FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId);
    DELETE FROM "Archive" WHERE "ConfigurationId" = p_ConfigurationId;
$$ LANGUAGE sql;

-- MigrationResultRepositoryPostgre.Get (automation API's history download): the newest results of a run.
CREATE OR REPLACE FUNCTION "GetMigrationResult"(p_ArchiveId integer)
RETURNS SETOF "MigrationResults" AS $$
    SELECT * FROM "MigrationResults" WHERE "ArchiveId" = p_ArchiveId ORDER BY "Id" DESC LIMIT 1;
$$ LANGUAGE sql;

-- MigrationResultRepositoryPostgre.Delete (the tools service's DeleteMigrationReport, sent by the archive page's delete while
-- the page's own transaction, which deletes the same rows, waits for it): rows another transaction is deleting are skipped.
CREATE OR REPLACE FUNCTION "DeleteMigrationResult"(p_ArchiveId integer)
RETURNS void AS $$
    DELETE FROM "MigrationResults" WHERE "Id" IN (SELECT "Id" FROM "MigrationResults" WHERE "ArchiveId" = p_ArchiveId FOR UPDATE SKIP LOCKED);
$$ LANGUAGE sql;

-- DomainStatisticsRepositoryPostgre.GetProjectLevelReport (statistics page's project level report): every user of every run
-- of the project's configurations with the run ("Batch") and its counts, oldest run first.
CREATE OR REPLACE VIEW "ProjectLevelReport" AS
    SELECT c."ProjectId", a."Id" AS "Batch", COALESCE(p."Name", p."Domain", '') AS "ProjectName", c."Name" AS "ConfigurationName", a."StartDate" AS "MigrationStartDate",
        a."CompletedDate" AS "MigrationEndDate", a."SourcePlatform", a."DestinationPlatform",
        s."UserId", s."Status", s."SizeImported", s."AppointmentExportFailure", s."AppointmentExportSuccess", s."AppointmentImportFailure",
        s."AppointmentImportSuccess", s."ChatMessageImportFailure", s."ChatMessageImportSuccess", s."ContactExportFailure", s."ContactExportSuccess",
        s."ContactImportFailure", s."ContactImportSuccess", s."DocumentExportFailure", s."DocumentExportSuccess", s."DocumentFolderExportFailure",
        s."DocumentFolderExportSuccess", s."DocumentFolderImportFailure", s."DocumentFolderImportSuccess", s."DocumentImportFailure",
        s."DocumentImportSuccess", s."EmailExportFailure", s."EmailExportSuccess", s."EmailImportFailure", s."EmailImportSuccess",
        s."FolderExportFailure", s."FolderImportFailure", s."GroupExportFailure", s."GroupExportSuccess", s."GroupImportFailure",
        s."GroupImportSuccess", s."GroupMemberExportFailure", s."GroupMemberExportSuccess", s."GroupMemberImportFailure",
        s."GroupMemberImportSuccess", s."OtherExportFailure", s."OtherExportSuccess", s."OtherImportFailure", s."OtherImportSuccess",
        s."TaskExportFailure", s."TaskExportSuccess", s."TaskImportFailure", s."TaskImportSuccess", s."TotalExportFailure", s."TotalExportSuccess",
        s."TotalImportFailure", s."TotalImportSuccess"
    FROM "Archive" a JOIN "Configurations" c ON c."Id" = a."ConfigurationId" JOIN "Projects" p ON p."Id" = c."ProjectId"
    JOIN "UserStatisticsArchive" s ON s."ArchiveId" = a."Id";

CREATE OR REPLACE FUNCTION "GetProjectLevelReport"(p_project_id uuid)
RETURNS SETOF "ProjectLevelReport" AS $$
    SELECT * FROM "ProjectLevelReport" WHERE "ProjectId" = p_project_id ORDER BY "Batch", "UserId";
$$ LANGUAGE sql;

-- The performance history of a running migration (MigrationProcessRepositoryPostgre; the progress page reads its history and
-- latest entry).
CREATE TABLE IF NOT EXISTS "MigrationProcessHistory" (
    "Id" serial PRIMARY KEY,
    "MigrationProcessId" text NOT NULL,
    "Date" timestamptz NOT NULL DEFAULT (now()),
    "CurrentUsers" bigint NOT NULL DEFAULT 0,
    "CurrentExport" double precision NOT NULL DEFAULT 0,
    "CurrentImport" double precision NOT NULL DEFAULT 0,
    "CurrentThroughput" bigint NOT NULL DEFAULT 0,
    "AverageExport" double precision NOT NULL DEFAULT 0,
    "AverageImport" double precision NOT NULL DEFAULT 0,
    "AverageThroughput" bigint NOT NULL DEFAULT 0,
    "TotalSizeExported" bigint NOT NULL DEFAULT 0,
    "TotalSizeImported" bigint NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS "IX_MigrationProcessHistory_MigrationProcessId" ON "MigrationProcessHistory" ("MigrationProcessId");

CREATE OR REPLACE FUNCTION "GetMigrationProcessHistory"(p_MigrationProcessId text)
RETURNS SETOF "MigrationProcessHistory" AS $$
    SELECT * FROM "MigrationProcessHistory" WHERE "MigrationProcessId" = p_MigrationProcessId ORDER BY "Date", "Id";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetLatestMigrationProcessHistory"(p_MigrationProcessId text)
RETURNS SETOF "MigrationProcessHistory" AS $$
    SELECT * FROM "MigrationProcessHistory" WHERE "MigrationProcessId" = p_MigrationProcessId ORDER BY "Date" DESC, "Id" DESC LIMIT 1;
$$ LANGUAGE sql;

-- The migration services known to the primary (MigrationServicesRepositoryPostgre.GetByServiceId: the primary's upgrade check
-- of an older secondary that beats).
CREATE TABLE IF NOT EXISTS "MigrationServices" (
    "Id" serial PRIMARY KEY,
    "ServiceId" text NOT NULL UNIQUE,
    "Version" text NOT NULL DEFAULT '',
    "State" integer NOT NULL DEFAULT 0,
    "UpdatedOn" timestamptz NOT NULL DEFAULT (now())
);

CREATE OR REPLACE FUNCTION "GetMigrationServiceById"(p_ServiceId text)
RETURNS SETOF "MigrationServices" AS $$
    SELECT * FROM "MigrationServices" WHERE "ServiceId" = p_ServiceId;
$$ LANGUAGE sql;

-- Large files the primary uploads to cloud storage (LargeFileUploadRepository; LargeFileUploadManager.UploadFile, through the
-- primary's UploadLargeFile, stores the upload, LargeFileUploadProcessor its end); a look-up key may name several uploads.
CREATE TABLE IF NOT EXISTS "LargeFileUploads" (
    "Id" uuid PRIMARY KEY,
    "LookUpKey" text NOT NULL,
    "FileName" text NULL,
    "State" smallint NOT NULL,
    "StartDate" timestamptz NOT NULL,
    "ExpirationDate" timestamptz NULL,
    "SignedUrl" text NULL,
    "ObjectName" text NULL
);
CREATE INDEX IF NOT EXISTS "IX_LargeFileUploads_LookUpKey" ON "LargeFileUploads" ("LookUpKey");

CREATE OR REPLACE FUNCTION "InsertLargeFileUpload"(p_Id uuid, p_LookUpKey text, p_FileName text, p_State smallint, p_StartDate timestamptz)
RETURNS void AS $$
    INSERT INTO "LargeFileUploads" ("Id", "LookUpKey", "FileName", "State", "StartDate") VALUES (p_Id, p_LookUpKey, p_FileName, p_State, p_StartDate);
$$ LANGUAGE sql;

-- The newest upload of the key.
CREATE OR REPLACE FUNCTION "GetLargeFileUploadByLookUpKey"(p_LookUpKey text)
RETURNS TABLE ("Id" uuid, "LookUpKey" text, "FileName" text, "State" integer, "StartDate" timestamptz, "ExpirationDate" timestamptz,
    "SignedUrl" text, "ObjectName" text) AS $$
    SELECT "Id", "LookUpKey", "FileName", "State", "StartDate", "ExpirationDate", "SignedUrl", "ObjectName"
    FROM "LargeFileUploads" WHERE "LookUpKey" = p_LookUpKey ORDER BY "StartDate" DESC LIMIT 1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateLargeFileUpload"(p_Id uuid, p_State smallint, p_SignedUrl text, p_ObjectName text, p_ExpirationDate timestamptz)
RETURNS void AS $$
    UPDATE "LargeFileUploads" SET "State" = p_State, "SignedUrl" = p_SignedUrl, "ObjectName" = p_ObjectName, "ExpirationDate" = p_ExpirationDate
    WHERE "Id" = p_Id;
$$ LANGUAGE sql;

-- Main platform database, baseline: run once by MainSqlDbManagerPostgre.EnsureDbUpToDate when it
-- creates the database (the seeded "Roles" rows follow it). The functions the repositories call
-- are in PostgreMigrationScript.sql, which runs on every start after this.
-- Column names are the model property names (Dapper maps rows by name).

-- One row (id "GlobalSettings") read by 062 GlobalSettings on PostgreSQL: the Redis location and
-- the stored instance key; the same shape GlobalSettings.CheckSchema creates.
CREATE TABLE IF NOT EXISTS globalsettings (id text PRIMARY KEY, redislocation text, encryptionversion text, installerurl text, inst text, featuredummyplatformenabled boolean NOT NULL DEFAULT false);

CREATE TABLE IF NOT EXISTS "Roles" (
    "Id" integer PRIMARY KEY,
    "Role" text NOT NULL
);

CREATE TABLE IF NOT EXISTS "Projects" (
    "Id" uuid PRIMARY KEY,
    "CustomerId" uuid NOT NULL,
    "Name" text NULL,
    "Domain" text NULL,
    "CreatedOn" timestamptz NOT NULL DEFAULT (now()),
    "CreatedBy" uuid NOT NULL,
    "IsArchived" boolean NOT NULL DEFAULT false,
    "MarkedForDeletion" boolean NOT NULL DEFAULT false,
    "HasFullDomainStats" boolean NOT NULL DEFAULT false,
    "IncompleteConnections" boolean NOT NULL DEFAULT false,
    "StoreHistoryInSqlite" boolean NOT NULL DEFAULT false,
    "SizeToEstimate" double precision NOT NULL DEFAULT 0,
    "Data" text NULL
);

CREATE TABLE IF NOT EXISTS "PlatformConnections" (
    "Id" serial PRIMARY KEY,
    "CustomerId" uuid NOT NULL,
    "Platform" integer NOT NULL,
    "Domain" text NULL,
    "Name" text NOT NULL,
    "ConnectionType" integer NOT NULL,
    "Settings" text NULL,
    "TestStatus" integer NOT NULL DEFAULT 0,
    "MigratedFromVersion" text NULL,
    "Tags" text NULL,
    "CreatedOn" timestamptz NOT NULL DEFAULT (now())
);

CREATE TABLE IF NOT EXISTS "ProjectConnections" (
    "Id" serial PRIMARY KEY,
    "ProjectId" uuid NOT NULL REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "SourceConnectionId" integer NULL REFERENCES "PlatformConnections" ("Id"),
    "DestinationConnectionId" integer NULL REFERENCES "PlatformConnections" ("Id"),
    "CreatedBy" uuid NOT NULL,
    "CreatedOn" timestamptz NULL DEFAULT (now())
);

CREATE TABLE IF NOT EXISTS "Configurations" (
    "Id" uuid PRIMARY KEY,
    "ProjectId" uuid NOT NULL REFERENCES "Projects" ("Id") ON DELETE CASCADE,
    "Name" text NOT NULL,
    "Description" text NULL,
    "Configuration" text NULL,
    "ParentId" uuid NULL,
    "SourceConnectionId" integer NULL,
    "DestinationConnectionId" integer NULL,
    "MigrationPhase" smallint NULL,
    "MigrationItemsBatchType" smallint NULL,
    "ConfigurationType" integer NOT NULL DEFAULT 0,
    "Status" text NULL,
    "Tags" text NULL,
    "UpgradeState" integer NOT NULL DEFAULT 0,
    "Domain" text NULL,
    "IsDomainEnvScan" boolean NOT NULL DEFAULT false,
    "IsDeleted" boolean NOT NULL DEFAULT false,
    "MarkedForDeletion" boolean NOT NULL DEFAULT false,
    "CreatedBy" uuid NOT NULL,
    "CreatedOn" timestamptz NOT NULL DEFAULT (now()),
    "ChangedBy" uuid NOT NULL,
    "ChangedOn" timestamptz NOT NULL DEFAULT (now())
);

CREATE TABLE IF NOT EXISTS "ConfigurationMigrationItems" (
    "Id" serial PRIMARY KEY,
    "IdField" text NULL,
    "ConfigurationId" uuid NOT NULL REFERENCES "Configurations" ("Id") ON DELETE CASCADE,
    "Migrate" boolean NOT NULL DEFAULT true,
    "ExportName" text NULL,
    "Name" text NULL,
    "Description" text NULL,
    "ImportName" text NULL,
    "Priority" boolean NOT NULL DEFAULT false,
    "Password" text NOT NULL DEFAULT '',
    "DocumentsPath" text NULL,
    "DocumentsDestinationPath" text NULL,
    "ArchivePath" text NULL,
    "Mail" boolean NOT NULL DEFAULT false,
    "Contacts" boolean NOT NULL DEFAULT false,
    "Tasks" boolean NOT NULL DEFAULT false,
    "Drive" boolean NOT NULL DEFAULT false,
    "Channels" boolean NOT NULL DEFAULT false,
    "Calendar" boolean NOT NULL DEFAULT false,
    "Sites" boolean NOT NULL DEFAULT false,
    "Notes" boolean NOT NULL DEFAULT false,
    "ObjectRef" text NULL,
    "ImportObjectRef" text NULL,
    "LinksParser" boolean NOT NULL DEFAULT false,
    "ExportType" integer NOT NULL DEFAULT 0,
    "ImportType" integer NOT NULL DEFAULT 0,
    "ChangedBy" uuid NULL,
    "ChangeTime" timestamptz NULL
);
CREATE INDEX IF NOT EXISTS "IX_ConfigurationMigrationItems_ConfigurationId" ON "ConfigurationMigrationItems" ("ConfigurationId");

-- The primary service's saved state, one row per "<state>_<machine>" (MasterStateRepositoryPostgre).
CREATE TABLE IF NOT EXISTS "MasterStates" (
    "Id" text PRIMARY KEY,
    "MachineName" text NOT NULL,
    "Data" text NULL
);

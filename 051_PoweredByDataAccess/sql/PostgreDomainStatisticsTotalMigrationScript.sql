-- Statistics database of one domain ("<domain>-statistics"), created and brought up to date by
-- DomainStatisticsSqlDbManagerPostgre.EnsureDbUpToDate. Runs on every start, so every statement
-- may run again. The composite types come first in DO blocks (PostgreScriptParser sends the text
-- before the first DO block, then the DO blocks, then the text after the last one).
-- Type fields follow Npgsql's composite mapping: snake_case of the property name unless the model
-- gives a [PgName].

DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'UserAggregateStatisticsType') THEN
        CREATE TYPE "UserAggregateStatisticsType" AS (user_id text, item_type integer, count bigint, size bigint);
    END IF;
END $$;

DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'TimeAggregateStatisticsType') THEN
        CREATE TYPE "TimeAggregateStatisticsType" AS (item_type integer, year integer, month integer, day integer, hour integer, minute integer, count bigint, size bigint);
    END IF;
END $$;

DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'RollingPerformanceStatisticsType') THEN
        CREATE TYPE "RollingPerformanceStatisticsType" AS (stat_date timestamptz, count bigint, size bigint);
    END IF;
END $$;

DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'Array') THEN
        CREATE TYPE "Array" AS ("Id" text);
    END IF;
END $$;

DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'UserLinkParserStatisticsType') THEN
        CREATE TYPE "UserLinkParserStatisticsType" AS ("UserId" text, "ConfigurationId" uuid, "Scanned" bigint, "Mapped" bigint, "Replaced" bigint, "AlreadyReplaced" bigint,
            "ReplacedDocs" bigint, "ReplacedSheets" bigint, "ReplacedSlides" bigint, "ReplacedFolders" bigint, "ReplacedOther" bigint, "HadNoLinks" boolean);
    END IF;
END $$;

CREATE TABLE IF NOT EXISTS "UserAggregateStatistics" (
    "UserId" text NOT NULL,
    "ItemType" integer NOT NULL,
    "Count" bigint NOT NULL DEFAULT 0,
    "Size" bigint NOT NULL DEFAULT 0,
    "ChangedOn" timestamptz NOT NULL DEFAULT (now()),
    "LastSentToPortal" timestamptz NULL,
    PRIMARY KEY ("UserId", "ItemType")
);

CREATE TABLE IF NOT EXISTS "TimeAggregateStatistics" (
    "ItemType" integer NOT NULL,
    "Year" integer NOT NULL,
    "Month" integer NOT NULL,
    "Day" integer NOT NULL,
    "Hour" integer NOT NULL,
    "Minute" integer NOT NULL,
    "Count" bigint NOT NULL DEFAULT 0,
    "Size" bigint NOT NULL DEFAULT 0,
    PRIMARY KEY ("ItemType", "Year", "Month", "Day", "Hour", "Minute")
);

CREATE TABLE IF NOT EXISTS "TimeAggregateStatisticsLastSend" (
    "Id" integer PRIMARY KEY CHECK ("Id" = 1),
    "LastSendDate" timestamptz NULL
);

CREATE TABLE IF NOT EXISTS "RollingPerformanceStatistics" (
    "StatDate" timestamptz PRIMARY KEY,
    "Count" bigint NOT NULL DEFAULT 0,
    "Size" bigint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS "MigrationTime" (
    "Id" serial PRIMARY KEY,
    "Start" timestamptz NULL,
    "End" timestamptz NULL
);

CREATE TABLE IF NOT EXISTS "UserMigrationTime" (
    "UserId" text PRIMARY KEY,
    "Duration" bigint NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS "UserLinkParserStatistics" (
    "UserId" text NOT NULL,
    "ConfigurationId" uuid NOT NULL,
    "Scanned" bigint NOT NULL DEFAULT 0,
    "Mapped" bigint NOT NULL DEFAULT 0,
    "Replaced" bigint NOT NULL DEFAULT 0,
    "AlreadyReplaced" bigint NOT NULL DEFAULT 0,
    "ReplacedDocs" bigint NOT NULL DEFAULT 0,
    "ReplacedSheets" bigint NOT NULL DEFAULT 0,
    "ReplacedSlides" bigint NOT NULL DEFAULT 0,
    "ReplacedFolders" bigint NOT NULL DEFAULT 0,
    "ReplacedOther" bigint NOT NULL DEFAULT 0,
    "NoLinks" boolean NOT NULL DEFAULT false,
    PRIMARY KEY ("UserId", "ConfigurationId")
);

-- Adds counts and sizes of one batch to the per-user totals; a changed row is due for the portal again.
CREATE OR REPLACE FUNCTION "MergeUserAggregateStatistics"(p_Items "UserAggregateStatisticsType"[])
RETURNS void AS $$
    INSERT INTO "UserAggregateStatistics" AS t ("UserId", "ItemType", "Count", "Size", "ChangedOn")
    SELECT i.user_id, i.item_type, SUM(i.count), SUM(i.size), now()
    FROM unnest(p_Items) AS i
    GROUP BY i.user_id, i.item_type
    ON CONFLICT ("UserId", "ItemType") DO UPDATE
        SET "Count" = t."Count" + excluded."Count",
            "Size" = t."Size" + excluded."Size",
            "ChangedOn" = excluded."ChangedOn";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MergeTimeAggregateStatistics"(p_Items "TimeAggregateStatisticsType"[])
RETURNS void AS $$
    INSERT INTO "TimeAggregateStatistics" AS t ("ItemType", "Year", "Month", "Day", "Hour", "Minute", "Count", "Size")
    SELECT i.item_type, i.year, i.month, i.day, i.hour, i.minute, SUM(i.count), SUM(i.size)
    FROM unnest(p_Items) AS i
    GROUP BY i.item_type, i.year, i.month, i.day, i.hour, i.minute
    ON CONFLICT ("ItemType", "Year", "Month", "Day", "Hour", "Minute") DO UPDATE
        SET "Count" = t."Count" + excluded."Count",
            "Size" = t."Size" + excluded."Size";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "MergeRollingPerformanceStatistics"(p_Items "RollingPerformanceStatisticsType"[])
RETURNS void AS $$
    INSERT INTO "RollingPerformanceStatistics" AS t ("StatDate", "Count", "Size")
    SELECT i.stat_date, SUM(i.count), SUM(i.size)
    FROM unnest(p_Items) AS i
    GROUP BY i.stat_date
    ON CONFLICT ("StatDate") DO UPDATE
        SET "Count" = t."Count" + excluded."Count",
            "Size" = t."Size" + excluded."Size";
$$ LANGUAGE sql;

-- StatisticsAggregatorRepositoryPostgre names the arguments ("p_ConfigurationId" => ..., "p_Items" => ...),
-- so the parameters keep that case (quoted); a database made with the unquoted names gets them anew.
DROP FUNCTION IF EXISTS "MergeUserLinkParserStatistics"(uuid, "UserLinkParserStatisticsType"[]);
CREATE OR REPLACE FUNCTION "MergeUserLinkParserStatistics"("p_ConfigurationId" uuid, "p_Items" "UserLinkParserStatisticsType"[])
RETURNS void AS $$
    INSERT INTO "UserLinkParserStatistics" AS t ("UserId", "ConfigurationId", "Scanned", "Mapped", "Replaced", "AlreadyReplaced",
        "ReplacedDocs", "ReplacedSheets", "ReplacedSlides", "ReplacedFolders", "ReplacedOther", "NoLinks")
    SELECT i."UserId", "p_ConfigurationId", i."Scanned", i."Mapped", i."Replaced", i."AlreadyReplaced",
        i."ReplacedDocs", i."ReplacedSheets", i."ReplacedSlides", i."ReplacedFolders", i."ReplacedOther", COALESCE(i."HadNoLinks", false)
    FROM unnest("p_Items") AS i
    ON CONFLICT ("UserId", "ConfigurationId") DO UPDATE
        SET "Scanned" = excluded."Scanned", "Mapped" = excluded."Mapped", "Replaced" = excluded."Replaced",
            "AlreadyReplaced" = excluded."AlreadyReplaced", "ReplacedDocs" = excluded."ReplacedDocs",
            "ReplacedSheets" = excluded."ReplacedSheets", "ReplacedSlides" = excluded."ReplacedSlides",
            "ReplacedFolders" = excluded."ReplacedFolders", "ReplacedOther" = excluded."ReplacedOther",
            "NoLinks" = excluded."NoLinks";
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetTimeAggregateStatisticsDateRange"()
RETURNS TABLE ("MinDate" timestamptz, "MaxDate" timestamptz) AS $$
    SELECT MIN(make_timestamptz("Year", "Month", "Day", "Hour", "Minute", 0, 'UTC')),
           MAX(make_timestamptz("Year", "Month", "Day", "Hour", "Minute", 0, 'UTC'))
    FROM "TimeAggregateStatistics";
$$ LANGUAGE sql;

-- Rows newer than the last send date (all rows before the first send).
CREATE OR REPLACE FUNCTION "GetTimeAggregateStatisticsSinceLastSentToPortal"()
RETURNS TABLE ("ItemType" integer, "Year" integer, "Month" integer, "Day" integer, "Hour" integer, "Minute" integer, "Count" bigint, "Size" bigint) AS $$
    SELECT t."ItemType", t."Year", t."Month", t."Day", t."Hour", t."Minute", t."Count", t."Size"
    FROM "TimeAggregateStatistics" t
    WHERE make_timestamptz(t."Year", t."Month", t."Day", t."Hour", t."Minute", 0, 'UTC') >
          COALESCE((SELECT "LastSendDate" FROM "TimeAggregateStatisticsLastSend" WHERE "Id" = 1), '-infinity'::timestamptz)
    ORDER BY 2, 3, 4, 5, 6, 1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "UpdateTimeAggregateStatisticsLastSendDate"(p_date timestamptz)
RETURNS void AS $$
    INSERT INTO "TimeAggregateStatisticsLastSend" ("Id", "LastSendDate") VALUES (1, p_date)
    ON CONFLICT ("Id") DO UPDATE SET "LastSendDate" = excluded."LastSendDate";
$$ LANGUAGE sql;

-- Users whose totals changed since they were last sent (or never sent).
CREATE OR REPLACE FUNCTION "GetUserAggregateStatisticsSinceLastSentToPortal"()
RETURNS TABLE ("UserId" text, "ItemType" integer, "Count" bigint, "Size" bigint) AS $$
    SELECT u."UserId", u."ItemType", u."Count", u."Size"
    FROM "UserAggregateStatistics" u
    WHERE u."UserId" IN (SELECT "UserId" FROM "UserAggregateStatistics"
                         WHERE "LastSentToPortal" IS NULL OR "ChangedOn" > "LastSentToPortal")
    ORDER BY u."UserId", u."ItemType";
$$ LANGUAGE sql;

-- The caller's send date, or now() when it gives none.
CREATE OR REPLACE FUNCTION "UpdateUserAggregateStatisticsLastSendDate"(p_items "Array"[], p_date timestamptz)
RETURNS void AS $$
    UPDATE "UserAggregateStatistics"
    SET "LastSentToPortal" = COALESCE(p_date, now())
    WHERE "UserId" IN (SELECT i."Id" FROM unnest(p_items) AS i);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION "GetUserStatisticsForPortal"(p_dateTimeThreshold timestamptz)
RETURNS TABLE ("UserId" text, "ItemType" integer, "Count" bigint, "Size" bigint) AS $$
    SELECT "UserId", "ItemType", "Count", "Size"
    FROM "UserAggregateStatistics"
    WHERE "ChangedOn" >= p_dateTimeThreshold
    ORDER BY "UserId", "ItemType";
$$ LANGUAGE sql;

-- Totals by item type (cursor ref1) and the migration's duration in seconds.
CREATE OR REPLACE PROCEDURE "GetProjectStatisticsDetails"(INOUT total_seconds bigint, INOUT ref1 refcursor)
AS $$
BEGIN
    SELECT COALESCE(SUM(EXTRACT(EPOCH FROM (COALESCE("End", now()) - "Start")))::bigint, 0)
    INTO total_seconds
    FROM "MigrationTime" WHERE "Start" IS NOT NULL;
    ref1 := 'GetProjectStatisticsDetails_ref1';
    OPEN ref1 FOR
        SELECT "ItemType", SUM("Count")::bigint AS "Count", SUM("Size")::bigint AS "Size"
        FROM "UserAggregateStatistics"
        GROUP BY "ItemType"
        ORDER BY "ItemType";
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION "GetLinkParserStatisticsForPortal"()
RETURNS TABLE ("Scanned" bigint, "Mapped" bigint, "Replaced" bigint, "AlreadyReplaced" bigint, "NoLinksUsers" bigint,
               "ReplacedDocs" bigint, "ReplacedSheets" bigint, "ReplacedSlides" bigint, "ReplacedFolders" bigint, "ReplacedOther" bigint) AS $$
    SELECT COALESCE(SUM("Scanned"), 0)::bigint, COALESCE(SUM("Mapped"), 0)::bigint, COALESCE(SUM("Replaced"), 0)::bigint,
           COALESCE(SUM("AlreadyReplaced"), 0)::bigint, COUNT(*) FILTER (WHERE "NoLinks"),
           COALESCE(SUM("ReplacedDocs"), 0)::bigint, COALESCE(SUM("ReplacedSheets"), 0)::bigint, COALESCE(SUM("ReplacedSlides"), 0)::bigint,
           COALESCE(SUM("ReplacedFolders"), 0)::bigint, COALESCE(SUM("ReplacedOther"), 0)::bigint
    FROM "UserLinkParserStatistics";
$$ LANGUAGE sql;

-- A start opens a new period; an end (start null) closes the open period.
CREATE OR REPLACE FUNCTION "SetMigrationTime"(p_process_start timestamptz, p_process_end timestamptz)
RETURNS void AS $$
BEGIN
    IF p_process_start IS NOT NULL THEN
        INSERT INTO "MigrationTime" ("Start", "End") VALUES (p_process_start, p_process_end);
    ELSE
        UPDATE "MigrationTime" SET "End" = p_process_end
        WHERE "Id" = (SELECT MAX("Id") FROM "MigrationTime" WHERE "End" IS NULL);
    END IF;
END;
$$ LANGUAGE plpgsql;

-- The time spent migrating one user, in seconds, replaced on every report.
CREATE OR REPLACE FUNCTION "InsertOrUpdateUserMigrationTime"(p_UserId text, p_Duration bigint)
RETURNS void AS $$
    INSERT INTO "UserMigrationTime" ("UserId", "Duration") VALUES (p_UserId, p_Duration)
    ON CONFLICT ("UserId") DO UPDATE SET "Duration" = excluded."Duration";
$$ LANGUAGE sql;

-- DomainStatisticsRepositoryPostgre.Get (059 DomainStatisticsController.GetUsersDomainStatistics): one page (p_page_number from 0) of the
-- users' totals over every item type, with their migration time and the count of all users the filter keeps ("TotalItems").
CREATE OR REPLACE FUNCTION "GetUsersDomainStatistics"(p_filter text, p_sort_direction text, p_sort_column text, p_page_size integer, p_page_number integer)
RETURNS TABLE ("UserId" text, "Count" bigint, "Size" bigint, "Duration" bigint, "TotalItems" bigint) AS $$
    WITH u AS (
        SELECT a."UserId", SUM(a."Count")::bigint AS "Count", SUM(a."Size")::bigint AS "Size", COALESCE(MAX(t."Duration"), 0)::bigint AS "Duration"
        FROM "UserAggregateStatistics" a LEFT JOIN "UserMigrationTime" t ON t."UserId" = a."UserId"
        WHERE COALESCE(p_filter, '') = '' OR a."UserId" ILIKE '%' || p_filter || '%'
        GROUP BY a."UserId")
    SELECT u."UserId", u."Count", u."Size", u."Duration", (COUNT(*) OVER ())::bigint FROM u
    ORDER BY CASE WHEN lower(COALESCE(p_sort_direction, '')) = 'desc' THEN NULL ELSE CASE lower(COALESCE(p_sort_column, '')) WHEN 'count' THEN u."Count" WHEN 'size' THEN u."Size" WHEN 'duration' THEN u."Duration" END END ASC,
             CASE WHEN lower(COALESCE(p_sort_direction, '')) = 'desc' THEN CASE lower(COALESCE(p_sort_column, '')) WHEN 'count' THEN u."Count" WHEN 'size' THEN u."Size" WHEN 'duration' THEN u."Duration" END END DESC,
             CASE WHEN lower(COALESCE(p_sort_direction, '')) = 'desc' THEN NULL ELSE u."UserId" END ASC,
             CASE WHEN lower(COALESCE(p_sort_direction, '')) = 'desc' THEN u."UserId" END DESC
    LIMIT CASE WHEN p_page_size > 0 THEN p_page_size END OFFSET CASE WHEN p_page_size > 0 THEN p_page_size * GREATEST(p_page_number, 0) ELSE 0 END;
$$ LANGUAGE sql;

-- DomainStatisticsRepositoryPostgre.GetUsersDomainStatisticsFull (059 DomainStatisticsController reports): every user's totals and migration time.
CREATE OR REPLACE FUNCTION "GetUsersDomainStatisticsFull"()
RETURNS TABLE ("UserId" text, "Count" bigint, "Size" bigint, "Duration" bigint) AS $$
    SELECT a."UserId", SUM(a."Count")::bigint, SUM(a."Size")::bigint, COALESCE(MAX(t."Duration"), 0)::bigint
    FROM "UserAggregateStatistics" a LEFT JOIN "UserMigrationTime" t ON t."UserId" = a."UserId"
    GROUP BY a."UserId" ORDER BY a."UserId";
$$ LANGUAGE sql;

-- DomainStatisticsRepositoryPostgre.GetDetails (059 DomainStatisticsController.GetUserDetailedDomainStatistics): a user's totals per item
-- type (every user's when no user is given).
CREATE OR REPLACE FUNCTION "GetUserDomainStatistics"(p_userid text)
RETURNS TABLE ("UserId" text, "ItemType" integer, "Count" bigint, "Size" bigint) AS $$
    SELECT "UserId", "ItemType", "Count", "Size" FROM "UserAggregateStatistics"
    WHERE COALESCE(p_userid, '') = '' OR "UserId" = p_userid
    ORDER BY "UserId", "ItemType";
$$ LANGUAGE sql;

-- Audit, statistics, notifications, uploads, processes and logs: the project statistics page's reads of the domain
-- (059 DomainStatisticsController: GetProjectStatistics, CalculateEstimate), through DomainStatisticsRepositoryPostgre.

-- GetStatsOverTime: the domain's items and bytes of each minute, over every item type.
CREATE OR REPLACE FUNCTION "GetProjectStatisticsOverTime"()
RETURNS TABLE ("Date" timestamptz, "Count" bigint, "Size" bigint) AS $$
    SELECT make_timestamptz("Year", "Month", "Day", "Hour", "Minute", 0, 'UTC'), SUM("Count")::bigint, SUM("Size")::bigint
    FROM "TimeAggregateStatistics"
    GROUP BY "Year", "Month", "Day", "Hour", "Minute"
    ORDER BY 1;
$$ LANGUAGE sql;

-- GetPerformanceStatsForDateRange: items and bytes a second over the last p_seconds of the migration (up to its newest minute).
CREATE OR REPLACE FUNCTION "GetProjectPerformanceStatistics"(p_seconds integer)
RETURNS TABLE ("AverageItemsSec" double precision, "AverageBytesSec" double precision) AS $$
    SELECT COALESCE(SUM("Count"), 0)::double precision / GREATEST(p_seconds, 1), COALESCE(SUM("Size"), 0)::double precision / GREATEST(p_seconds, 1)
    FROM "RollingPerformanceStatistics"
    WHERE "StatDate" > (SELECT MAX("StatDate") FROM "RollingPerformanceStatistics") - make_interval(secs => p_seconds);
$$ LANGUAGE sql;

-- GetAggregatedPerformanceStats: the items and bytes of each minute, oldest first.
CREATE OR REPLACE FUNCTION "GetProjectAggregatedPerformanceStatistics"()
RETURNS TABLE ("StatDate" timestamptz, "Count" bigint, "Size" bigint) AS $$
    SELECT "StatDate", "Count", "Size" FROM "RollingPerformanceStatistics" ORDER BY "StatDate";
$$ LANGUAGE sql;

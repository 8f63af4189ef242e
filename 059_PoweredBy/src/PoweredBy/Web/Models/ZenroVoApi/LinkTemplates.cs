/*
 * Gathers HAL link definitions for the versioned API routes, grouped by resource into nested
 * static classes. Each property is expression-bodied, so every read builds a new Link from a
 * relation name and an href template. Templates containing {id} carry a placeholder for a resource
 * id.
 */
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi
{
    public static class LinkTemplates
    {
        public static class MigrationItems
        {
            public static Link Item =>
                new Link("migration-items", "api/v1/migration-items/{id}");

            /// <summary>
            /// Shares the migration-items relation name with Item; only the href differs.
            /// </summary>
            public static Link List =>
                new Link("migration-items", "api/v1/migration-items");

            public static Link ImportItems =>
                new Link("import-migration-items", "api/v1/migration-items/import");

            /// <summary>
            /// Its href points at the worker-task route rather than under migration-items, and its
            /// {id} is a worker task id.
            /// </summary>
            public static Link CheckImportItemsState =>
                new Link("import-migration-items-state", "api/v1/worker-task/{id}/task-state");
        }

        public static class Migrations
        {
            public static Link ListMigrations =>
                new Link("list-migrations", "api/v1/migrations");

            public static Link Migration =>
                new Link("migrations", "api/v1/migrations/{id}");

            /// <summary>
            /// Same href template as Migration but with its own relation name, so both links can
            /// appear on one resource without clashing.
            /// </summary>
            public static Link ParentMigration =>
                new Link("parent-migrations", "api/v1/migrations/{id}");

            public static Link History =>
                new Link("migration-history", "api/v1/history/migration/{id}");

            public static Link ListHistories =>
                new Link("migration-histories", "api/v1/history");
        }

        public static class Projects
        {
            public static Link ListProjects =>
                new Link("list-projects", "api/v1/projects");

            public static Link Project =>
                new Link("project", "api/v1/projects/{id}");
        }

        public static class Statistics
        {
            public static Link Statistic =>
                new Link("statistic", "api/v1/statistics/{id}");

            public static Link MigrationItemsStatistics =>
                new Link("migration-items-statistics", "api/v1/statistics/migration-items");
        }

        public static class TestConnection
        {
            public static Link Start =>
                new Link("start-connection-test", "api/v1/connection-test");

            public static Link State =>
                new Link("test-connection-state", "api/v1/connection-test/{id}");
        }
    }
}

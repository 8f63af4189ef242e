/*
 * Browser payload for a deleted archived project: it copies the project id from the bus event and
 * Json.NET serializes it as "projectId".
 */
using MelveVia.Grpc.Common.Models.Events;
using System;
using Newtonsoft.Json;
using PoweredBy.MigrationInterface.NServiceBus.Events;

namespace PoweredBy.Web.SignalR
{
    public class ArchivedProjectDeletedInfo
    {
        private Guid _projectId;

        /// <summary>
        /// The event must be non-null, because its ProjectId is read directly.
        /// </summary>
        public ArchivedProjectDeletedInfo(ArchivedProjectDeletedEvent archivedProjectDeletedEvent)
        {
            ProjectId = archivedProjectDeletedEvent.ProjectId;
        }

        [JsonProperty("projectId")]
        public Guid ProjectId
        {
            get => _projectId;
            set => _projectId = value;
        }
    }
}

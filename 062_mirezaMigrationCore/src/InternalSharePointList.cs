/*
 * Plain data holder for one SharePoint list: its identity, title, base type and template, item
 * count, timestamps, role assignments, field names and schema XML, and the ids of the site and web
 * that contain it. Reference-type members start null, and Created and Modified keep the DateTime
 * default until they are assigned.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSharePointList
    {
        public string ServerRelativeUrl { get; set; } = null;
        public Guid Id { get; set; } = Guid.Empty;
        public string Title { get; set; } = null;
        public string BaseType { get; set; } = null;
        public bool Hidden { get; set; } = false;
        public int ItemCount { get; set; } = 0;
        public string Hash { get; set; } = null;
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        /// <summary>
        /// This property has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<SharePointRoleAssignment> SharePointRoleAssignment { get; set; }
        public int BaseTemplate { get; set; }
        public bool EnableVersioning { get; set; } = false;
        public string EntityTypeName { get; set; } = null;
        public List<string> Fields { get; set; } = null;
        public string SourceListId { get; set; } = null;
        public bool IsCatalog { get; set; } = false;
        public string RootFolderUniqueId { get; set; } = null;
        public string SchemaXml { get; set; } = null;
        public string SiteId { get; set; } = null;
        public string WebId { get; set; } = null;

    }
}

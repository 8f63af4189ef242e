/*
 * Base for migration item records, keyed by an int from EntityBase. It holds export and import
 * names, a password, document and archive paths, object references, and one bool per content kind.
 */
using System;
using NpgsqlTypes;

namespace PoweredBy.DataAccess.Models;

public abstract class MigrationItemBase : EntityBase<int>
{
    /// <summary>
    /// PgName gives the name Npgsql uses for this member when mapping PostgreSQL types. Each
    /// attribute repeats its property's name, so renaming a property leaves its database name as it
    /// was. Changing an attribute value changes the mapping and must match the database field.
    /// </summary>
    [PgName("IdField")]
    public string IdField { get; set; }

    [PgName("ConfigurationId")]
    public Guid ConfigurationId { get; set; }

    [PgName("Migrate")]
    public bool Migrate { get; set; }

    [PgName("ExportName")]
    public string ExportName { get; set; }

    [PgName("Name")]
    public string Name { get; set; }

    [PgName("Description")]
    public string Description { get; set; }

    [PgName("ImportName")]
    public string ImportName { get; set; }

    /// <summary>
    /// Priority is a bool flag, not a numeric rank.
    /// </summary>
    [PgName("Priority")]
    public bool Priority { get; set; }

    [PgName("Password")]
    public string Password { get; set; }

    [PgName("DocumentsPath")]
    public string DocumentsPath { get; set; }

    [PgName("DocumentsDestinationPath")]
    public string DocumentsDestinationPath { get; set; }

    [PgName("ArchivePath")]
    public string ArchivePath { get; set; }

    /// <summary>
    /// The flags from Mail through LinksParser each have a matching optional filter of the same
    /// name in MigrationItemsFilter.
    /// </summary>
    [PgName("Mail")]
    public bool Mail { get; set; }

    [PgName("Contacts")]
    public bool Contacts { get; set; }

    [PgName("Tasks")]
    public bool Tasks { get; set; }

    [PgName("Drive")]
    public bool Drive { get; set; }

    [PgName("Channels")]
    public bool Channels { get; set; }

    [PgName("Calendar")]
    public bool Calendar { get; set; }

    [PgName("Sites")]
    public bool Sites { get; set; }

    [PgName("Notes")]
    public bool Notes { get; set; }

    [PgName("ObjectRef")]
    public string ObjectRef { get; set; }

    [PgName("ImportObjectRef")]
    public string ImportObjectRef { get; set; }

    [PgName("LinksParser")]
    public bool LinksParser { get; set; }
}

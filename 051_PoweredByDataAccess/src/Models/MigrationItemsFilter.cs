/*
 * Criteria for listing migration items: page start and length, search text, sort column and
 * direction, export and import user types, import names, and one flag per item setting. Every
 * member is nullable, so any of them can be left unset.
 */
using mireza.Migration.Core;
using System.Collections.Generic;

namespace PoweredBy.DataAccess.Models;

public class MigrationItemsFilter
{
    public int? PageStart { get; set; }
    public int? PageLength { get; set; }
    public string SearchText { get; set; }
    public string SortingColumn { get; set; }
    public SortingDirection? SortingDirection { get; set; }
    public List<UserType> ExportUserTypes { get; set; }
    public List<UserType> ImportUserTypes { get; set; }
    public List<string> ImportNames { get; set; }
    /// <summary>
    /// These bool? flags line up by name with the bool properties of MigrationItemBase.
    /// </summary>
    public bool? Migrate { get; set; }
    public bool? Priority { get; set; }
    public bool? Mail { get; set; }
    public bool? Contacts { get; set; }
    public bool? Tasks { get; set; }
    public bool? Drive { get; set; }
    public bool? Sites { get; set; }
    public bool? Calendar { get; set; }
    public bool? Notes { get; set; }
    public bool? Channels { get; set; }
    public bool? LinksParser { get; set; }
}

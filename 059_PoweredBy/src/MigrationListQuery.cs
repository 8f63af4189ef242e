/*
 * Holds the paging, search text, sort and migration-state filter settings of a migration list
 * request behind get/set method pairs. Describe renders all six into one string.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Common.Models;

internal sealed class MigrationListQuery
{
    /// <summary>
    /// Stays null until SetMigrationStates is called.
    /// </summary>
    private List<MigrationState> migrationStates;
    private int pageNumber;
    private int pageSize;
    private string searchText;
    private SortDirection sortDirection;
    private string sortField;

    public List<MigrationState> GetMigrationStates()
    {
        return this.migrationStates;
    }

    public void SetMigrationStates(List<MigrationState> value)
    {
        this.migrationStates = value;
    }

    public int GetPageNumber()
    {
        return this.pageNumber;
    }

    public void SetPageNumber(int value)
    {
        this.pageNumber = value;
    }

    public int GetPageSize()
    {
        return this.pageSize;
    }

    public void SetPageSize(int value)
    {
        this.pageSize = value;
    }

    public string GetSearchText()
    {
        return this.searchText;
    }

    public void SetSearchText(string value)
    {
        this.searchText = value;
    }

    public SortDirection GetSortDirection()
    {
        return this.sortDirection;
    }

    public void SetSortDirection(SortDirection value)
    {
        this.sortDirection = value;
    }

    public string GetSortField()
    {
        return this.sortField;
    }

    public void SetSortField(string value)
    {
        this.sortField = value;
    }

    /// <summary>
    /// The resolved format string receives six arguments in this order: page number, page size,
    /// search text, sort direction, sort field, joined states. SetMigrationStates must be called
    /// first, since string.Join rejects a null sequence.
    /// </summary>
    public string Describe()
    {
        return string.Format(
            StringResolver.ResolveString(-755352008),
            this.GetPageNumber(),
            this.GetPageSize(),
            this.GetSearchText(),
            this.GetSortDirection(),
            this.GetSortField(),
            string.Join(StringResolver.ResolveString(-755351835), this.GetMigrationStates()));
    }
}

/*
 * Holds four export settings, a name, title, description and item list, behind plain get and set
 * methods. No value is checked, and the setters store references, so GetItems returns the same
 * list object that was last passed to SetItems.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class ExportOptions
{
  /// <summary>
  /// The fields are hidden from debugger variable views, so inspect them through the getters.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string name;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string title;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string description;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private IList<string> items;

  public string GetName() => this.name;

  public void SetName(string value) => this.name = value;

  public string GetTitle() => this.title;

  public void SetTitle(string value) => this.title = value;

  public string GetDescription() => this.description;

  public void SetDescription(string value) => this.description = value;

  public IList<string> GetItems() => this.items;

  public void SetItems(IList<string> value) => this.items = value;
}

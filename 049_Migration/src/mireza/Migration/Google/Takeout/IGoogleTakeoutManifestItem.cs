namespace mireza.Migration.Google.Takeout
{
  using System.Collections.Generic;

  public interface IGoogleTakeoutManifestItem
  {
    /// <summary>
    /// Null for the root node.
    /// </summary>
    IGoogleTakeoutManifestItem Parent { get; set; }

    /// <summary>
    /// Length of the longest connected path from this node to a leaf.
    /// </summary>
    int Height { get; }

    GoogleTakeoutManifestItemType Type { get; set; }

    string Name { get; set; }

    /// <summary>
    /// A File node has no child items.
    /// </summary>
    List<GoogleTakeoutManifestItem> ChildItems { get; set; }

    /// <summary>
    /// Nodes along the path that gives Height.
    /// </summary>
    IEnumerable<IGoogleTakeoutManifestItem> LongestPathNodes();

    IEnumerable<IGoogleTakeoutManifestItem> AllDirectories();

    string FullPath { get; }
  }
}

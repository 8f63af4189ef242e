/*
 * Reads a deployment manifest and a user-group map, exposing counts by kind of object, a total and
 * the highest list item id.
 */
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestReader
    {
        void SaveManifest(IManifestReaderOptions manifestReaderOptions);
        (Dictionary<string, int> UsersDictionary, Dictionary<string, int> GroupsDictionary) SaveDeploymentUserGroupMap(string deploymentUserGroupMapPath);
        int GetMaxListItemId();
        int DocumentLibrary { get; }
        int Files { get; }
        int Folders { get; }
        int ListItems { get; }
        int Lists { get; }
        int Total { get; }
    }
}

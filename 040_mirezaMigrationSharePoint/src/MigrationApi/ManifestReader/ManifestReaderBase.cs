/*
 * Base for manifest readers. It parses a deployment manifest XML file into generic SharePoint
 * objects and hands the whole list to a derived class's SaveManifest overload. It also turns a
 * user/group map XML file into name-to-id dictionaries. Both read methods can delete their input
 * file afterwards, whether or not reading succeeded. Derived classes fill in the public counters
 * and the list item id that this class reports.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Common.Utils;
using mireza.Common.XmlHelpers;

using mireza.Migration.Core;
using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.DeploymentUserGroup;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Grpc.Common.Utils;



namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader
{
    public abstract class ManifestReaderBase : IManifestReader
    {
        protected readonly Configuration Configuration;
        protected readonly string ImportName;
        /// <summary>
        /// When true (the default), each public read method removes its input file in a finally
        /// block, so the file is deleted even if parsing throws.
        /// </summary>
        private readonly bool _deleteDownloadedFiles;
        /// <summary>
        /// Nothing in this class assigns this field, so GetMaxListItemId returns 0 unless a derived
        /// class sets it.
        /// </summary>
        protected int _listItemId;
        private int _documentLibrary;
        private int _files;
        private int _folders;
        private int _listItems;
        private int _lists;

        /// <summary>
        /// Receives every deployment item read from the manifest as a fully built list, together
        /// with the caller's options.
        /// </summary>
        protected abstract void SaveManifest(List<SPGenericObject> spGenericObjects, IManifestReaderOptions manifestReaderOptions);

        protected ManifestReaderBase(Configuration configuration, string importName, bool deleteDownloadedFiles = true)
        {
            // Both checks run before any field is set, so a half-built reader is never created.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(importName, nameof(importName));
            ImportName = importName;
            Configuration = configuration;
            _deleteDownloadedFiles = deleteDownloadedFiles;
        }

        public int DocumentLibrary
        {
            get => _documentLibrary;
            protected set => _documentLibrary = value;
        }

        public int Files
        {
            get => _files;
            protected set => _files = value;
        }

        public int Folders
        {
            get => _folders;
            protected set => _folders = value;
        }

        public int ListItems
        {
            get => _listItems;
            protected set => _listItems = value;
        }

        public int Lists
        {
            get => _lists;
            protected set => _lists = value;
        }

        /// <summary>
        /// Sum of the counters set by derived classes; for example 1 library, 10 files, 2 folders,
        /// 5 items and 1 list give 19.
        /// </summary>
        public int Total => DocumentLibrary + Files + Folders + ListItems + Lists;


        public int GetMaxListItemId()
        {
            return _listItemId;
        }

        /// <summary>
        /// Reads the deployment user group map given from the path, then returns the maps of user identifier and group name maps
        /// </summary>
        public (Dictionary<string, int> UsersDictionary, Dictionary<string, int> GroupsDictionary) SaveDeploymentUserGroupMap(
            string deploymentUserGroupMapPath)
        {
            // The try/finally makes sure the map file is removed even when opening or
            // deserializing it fails.
            try
            {
                DeploymentUserGroupMap deploymentUserGroupMap;
                XmlSerializer serializer = new XmlSerializer(typeof(DeploymentUserGroupMap));

                // FileMode.Open throws if the file does not exist, and the finally block still
                // tries the removal.
                using (FileStream fileStream = new FileStream(deploymentUserGroupMapPath, FileMode.Open))
                {
                    deploymentUserGroupMap = (serializer.Deserialize(fileStream) as DeploymentUserGroupMap);
                    // When the deserialized root is not a DeploymentUserGroupMap, the method
                    // returns two empty dictionaries instead of failing.
                    if (deploymentUserGroupMap == null)
                    {
                        return (new Dictionary<string, int>(), new Dictionary<string, int>());
                    }
                }
                return GenerateUserGroupDictionaries(deploymentUserGroupMap);
            }
            finally
            {
                if (_deleteDownloadedFiles)
                    SafeFileUtils.RemoveFileSafe(deploymentUserGroupMapPath);
            }
        }

        public void SaveManifest(IManifestReaderOptions manifestReaderOptions)
        {
            ThrowIf.Argument.IsNull(manifestReaderOptions, nameof(manifestReaderOptions));
            // Both checks run outside the try block, so invalid options throw before any file is
            // deleted.
            ThrowIf.Argument.IsEmpty(manifestReaderOptions.ManifestPath, nameof(manifestReaderOptions.ManifestPath));
            try
            {
                var deploymentManifestPath = manifestReaderOptions.ManifestPath;
                var xmlReaderSetting = new XmlReaderSettings
                {
                    CheckCharacters = false, // Disable to avoid file encoding issues.
                };

                using (var reader = XmlReader.Create(deploymentManifestPath, xmlReaderSetting))
                {
                    // The list is built inside the using block, so the derived class never
                    // enumerates a reader that has already been disposed.
                    var deploymentGeneric =
                        reader.ReadXml<SPGenericObject>(DeploymentManifestXmlConsts.DeploymentManifest,
                            DeploymentManifestXmlConsts.DeploymentItem);

                    SaveManifest(deploymentGeneric.ToList(), manifestReaderOptions);
                }
            }
            finally
            {
                if (_deleteDownloadedFiles)
                    SafeFileUtils.RemoveFileSafe(manifestReaderOptions.ManifestPath);
            }
        }

        private static (Dictionary<string, int> UsersDictionary, Dictionary<string, int> GroupsDictionary) GenerateUserGroupDictionaries(
            DeploymentUserGroupMap deploymentUserGroupMap)
        {
            ThrowIf.Argument.IsNull(deploymentUserGroupMap, nameof(deploymentUserGroupMap));

            var users = new Dictionary<string, int>();
            var groups = new Dictionary<string, int>();

            if (deploymentUserGroupMap.Users != null)
            {
                foreach (var deploymentUser in deploymentUserGroupMap.Users)
                {
                    // A user is keyed by email when it has one not already taken; otherwise the
                    // login is used. For example, two users sharing "a@x" give the first an email
                    // key and the second its login key.
                    if (!string.IsNullOrEmpty(deploymentUser.Email) && !users.ContainsKey(deploymentUser.Email))
                    {
                        users.Add(deploymentUser.Email, deploymentUser.Id);
                    }
                    else
                    {
                        // If the login is also taken, the user is skipped and the first entry's id
                        // stays.
                        if (!users.ContainsKey(deploymentUser.Login))
                            users.Add(deploymentUser.Login, deploymentUser.Id);
                    }
                }
            }

            if (deploymentUserGroupMap.Groups != null)
            {
                foreach (var deploymentGroup in deploymentUserGroupMap.Groups)
                {
                    // Groups are keyed by name; on duplicate names the first id wins and later
                    // ones are ignored.
                    if (!groups.ContainsKey(deploymentGroup.Name))
                    {
                        groups.Add(deploymentGroup.Name, deploymentGroup.Id);
                    }
                }
            }

            return (users, groups);
        }
    }
}

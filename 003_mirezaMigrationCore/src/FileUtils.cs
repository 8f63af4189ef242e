namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    using mireza.Common;

    using global::Pri.LongPath;

    using NLog;

    using IOException = System.IO.IOException;
    using DirectoryNotFoundException = System.IO.DirectoryNotFoundException;
    using FileNotFoundException = System.IO.FileNotFoundException;
    using PathTooLongException = System.IO.PathTooLongException;

    /// <summary>
    /// File and folder helpers. Listing runs under the default retry policy, and network shares are
    /// connected through mpr.dll.
    /// </summary>
    public class FileUtils
    {
        private static readonly Logger Logger = LogManager.GetLogger(LogCategories.Common);

        /// <summary>
        /// Returns folderPath followed by every nested folder, depth first. For example, A with
        /// child B and grandchild C gives [A, B, C].
        /// </summary>
        public static List<string> GetDirectoryPaths(string folderPath)
        {
            // Only a plain IOException is rethrown unchanged, so the retry policy can retry it.
            // Every other failure is wrapped in NonRetryableException so the scan stops at once.
            return RetryHelper.GetDefault().Execute(() =>
                {
                    try
                    {
                        List<string> output = new List<string> { folderPath };

                        Logger.Debug("Get directory paths for " + folderPath);
                        string[] directories;
                        try
                        {
                            directories = global::Pri.LongPath.Directory.GetDirectories(folderPath, "*", System.IO.SearchOption.TopDirectoryOnly);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Exception while faeting GetDirectories: " + folderPath + ": " + ex.Message);
                            throw;
                        }

                        foreach (string directory in directories)
                        {
                            // Each recursive call runs under its own retry wrapper, so a transient
                            // failure deep in the tree retries only that subtree.
                            output.AddRange(GetDirectoryPaths(directory));
                        }

                        return output;

                    }
                    catch (IOException ex)
                        when (!(ex is DirectoryNotFoundException)
                              && !(ex is FileNotFoundException)
                              && !(ex is PathTooLongException))
                    {
                        Logger.Warn("Exception while retrying GetDirectoryPaths: " + ex.Message);
                        throw;
                    }
                    catch (ArgumentException ex)
                    {
                        // The invalid file-name characters are added to the message to help
                        // diagnose the bad path, because the argument exception itself does not
                        // name the offending character.
                        string msg = "Argument exception while getting files in directory. " + ex.Message + " " + folderPath
                                     + " with invalid path chars: "
                                     + string.Join(" ", Path.GetInvalidFileNameChars());
                        Logger.Warn(msg);
                        throw new NonRetryableException(msg);
                    }
                    catch (Exception ex)
                    {
                        throw new NonRetryableException("Exception scanning directories", ex);
                    }

                }, 
                "GetFilesRecursive");
        }

        /// <summary>
        ///     Deletes any files in the static folder.
        /// </summary>
        /// <param name="staticFolder"> The static Folder. </param>
        /// <param name="pattern">Cleanup pattern</param>
        public static void DeleteFilesWithPattern(string staticFolder, string pattern)
        {
            // Only the top folder is searched. The existence check skips files removed by someone
            // else after the listing was taken.
            foreach (string file in global::Pri.LongPath.Directory.GetFiles(staticFolder, pattern))
            {
                if (global::Pri.LongPath.File.Exists(file))
                {
                    global::Pri.LongPath.File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Lists files directly inside folderPath, with no recursion. A null or empty filter list,
        /// or one containing "*", returns every file.
        /// </summary>
        public static List<string> GetFilePaths(string folderPath, List<string> filters)
        {
            return RetryHelper.GetDefault().Execute(
                () =>
                    {
                        try
                        {
                            if (filters == null || filters.Count == 0 || filters.Contains("*"))
                            {
                                return new List<string>(
                                    global::Pri.LongPath.Directory.GetFiles(
                                        folderPath,
                                        "*",
                                        System.IO.SearchOption.TopDirectoryOnly));
                            }

                            List<string> output = new List<string>();

                            // Each filter is searched separately, so a file matching two filters
                            // is listed twice.
                            foreach (string filter in filters)
                            {
                                output.AddRange(
                                    global::Pri.LongPath.Directory.GetFiles(
                                        folderPath,
                                        filter,
                                        System.IO.SearchOption.TopDirectoryOnly));
                            }

                            return output;

                        }
                        catch (IOException ex) when (!(ex is DirectoryNotFoundException)
                                                     && !(ex is FileNotFoundException)
                                                     && !(ex is PathTooLongException))
                        {
                            Logger.Warn("Exception while GetFilePaths: " + ex.Message + " " + folderPath);
                            throw;
                        }
                        catch (ArgumentException ex)
                        {
                            string msg = "Argument exception while getting files in directory. " + ex.Message + " "
                                         + folderPath + " with invalid path chars: "
                                         + string.Join(" ", Path.GetInvalidFileNameChars());
                            Logger.Warn(msg);
                            throw new NonRetryableException(msg);
                        }
                        catch (Exception ex)
                        {
                            throw new NonRetryableException("Exception scanning files for " + folderPath, ex);
                        }

                    }, 
                "GetFilePaths");
        }

        /// <summary>
        ///     Renames the with last write date and move to sub dir => YYYY-MM-DD.EXTENSION
        /// </summary>
        /// <param name="file"> The file. </param>
        /// <param name="replacePattern">Pattern to remove from 'basename'</param>
        /// <param name="moveToSubDirectory"> The move to subdirectory. </param>
        /// <returns> The <see cref="FileInfo" />. </returns>
        public static global::Pri.LongPath.FileInfo RenameWithLastWriteDateAndMoveToSubdir(
            global::Pri.LongPath.FileInfo file,
            string replacePattern,
            string moveToSubDirectory)
        {
            try
            {
                Logger.Trace("Rename " + file.FullName);
                // The stamp must be read before MoveTo, because the rename happens in place on
                // this FileInfo.
                string datePrefix = file.LastWriteTimeUtc.ToString("yyyy-MM-dd-HHmmss");
                string filePart = global::Pri.LongPath.Path.GetFileNameWithoutExtension(file.Name);
                string extension = global::Pri.LongPath.Path.GetExtension(file.Name);

                // When the pattern matches, every match is replaced with "_" plus the stamp,
                // instead of appending the stamp at the end of the name.
                if (!string.IsNullOrEmpty(replacePattern) && Regex.IsMatch(filePart, replacePattern))
                {
                    filePart = Regex.Replace(filePart, replacePattern, "_" + datePrefix);
                }
                else
                {
                    filePart += "_" + datePrefix;
                }

                string newFile = filePart + extension;

                // The subfolder path is relative to the file's own folder. It must already exist,
                // because MoveTo does not create it.
                string dest = string.IsNullOrEmpty(moveToSubDirectory)
                    ? global::Pri.LongPath.Path.Combine(file.DirectoryName, newFile)
                    : global::Pri.LongPath.Path.Combine(file.DirectoryName, moveToSubDirectory, newFile);

                file.MoveTo(dest);

                return new global::Pri.LongPath.FileInfo(dest);

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception while renaming and moving");
            }

            return null;
        }

        /// <summary>
        /// Treats a file as accessible only when it can be opened for read and write with no
        /// sharing. A lock held by any other process makes this return false.
        /// </summary>
        public static bool IsFileAccessible(global::Pri.LongPath.FileInfo file)
        {
            System.IO.FileStream stream = null;
            string path = string.Empty;
            try
            {
                path = file.FullName;
                stream = file.Open(System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
            }
            catch (System.IO.IOException e)
            {
                // Only IOException is caught. Other errors, such as denied access, propagate to
                // the caller.
                Logger.Trace(e, "Unavailable path: " + path);
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            //file is not locked
            return true;
        }

        public static bool IsUncPath(string path)
        {
            // A null path is not UNC. Only a leading double backslash counts as UNC.
            return path != null && path.StartsWith(@"\\");
        }

        /// <summary>
        /// Connects a UNC share with the current credentials when the folder cannot be seen. Local
        /// paths and shares already reachable are left alone.
        /// </summary>
        public static void EnsureUncAvailability(string path)
        {
            if (path != null && IsUncPath(path))
            {
                if (!global::Pri.LongPath.Directory.Exists(path))
                {
                    Logger.Debug("Ensure UNC with WNetAddConnection2: " + path);

                    try
                    {
                        NETRESOURCE nr = new NETRESOURCE { lpLocalName = null, lpRemoteName = path, lpProvider = null };
                        // No local drive letter, password or user name is passed, so the
                        // connection uses the current logon. Flags set to 0 means the connection
                        // is not remembered in the profile.
                        int result = WNetAddConnection2(nr, null, null, 0);
                        // WNetAddConnection2 returns 0 on success and a Win32 error code
                        // otherwise. The code itself is not kept in the message.
                        if (result != 0)
                        {
                            throw new Exception("Could not resolve path");
                        }
                        else
                        {
                            Logger.Debug("UNC succeeds: " + path);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("UNC w/credentials failed for: " + path + ": " + ex.Message);
                        // The inner exception is not attached; only its message is carried into
                        // the new exception.
                        throw new Exception("Could not resolve UNC path: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Native mpr.dll entry point. The argument order follows the native signature: resource,
        /// password, user name, flags.
        /// </summary>
        [DllImport("mpr.dll")]
        public static extern int WNetAddConnection2(
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUsername,
            int dwFlags);

        /// <summary>
        /// Checks if current document should be exported no matter the workflow status
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="id">File Identifier</param>
        /// <param name="size">File size</param>
        /// <returns>true if file should be re-sent</returns>
        public static bool ForceRemigrationOverSize(Configuration configuration, string id, long size)
        {
            // The check is off when the limit is 0 or less. A size of 0 never forces remigration,
            // even when a limit is set.
            if (configuration.DocumentsForceRemigrationOver > 0 && size != 0
                                                                && size >= configuration.DocumentsForceRemigrationOver)
            {
                // The logged number is the file size, not the limit.
                Logger.Warn("{0} is larger than the force remigration size: {1}", id, size);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if current document should be exported no matter the workflow status
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="id">File Identifier</param>
        /// <param name="lastMigratedHash">Last hash</param>
        /// <param name="thisHash">Current hash</param>
        /// <param name="size">File size</param>
        /// <returns>true if file should be re-sent</returns>
        public static bool ForceRemigration(Configuration configuration, string id, string lastMigratedHash,
            string thisHash, long size)
        {
            // A size over the limit forces remigration before any hash is compared.
            if (ForceRemigrationOverSize(configuration, id, size))
            {
                return true;
            }

            // The hashes are compared only when delta drive migration is on. Two null hashes count
            // as equal, while a null and a non-null hash count as different.
            if (configuration.DocumentsEnableDeltaDriveMigration && lastMigratedHash != thisHash)
            {
                Logger.Warn("{0} exists, but the hash is different from last: {1} vs {2}", id, lastMigratedHash, thisHash);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates and exports the user root or '_TOP'
        /// </summary>
        /// <returns>The user 'fake' root document</returns>
        public static InternalDocument ProcessTopLevelFolder(
            Configuration configuration,
            IImportMonitor monitor,
            UserStatistics statistics,
            UserConfiguration user,
            DocumentLocationType streamType,
            SharePointDocumentLibrary listDetail = null)
        {
            if (string.IsNullOrEmpty(configuration.SharePointTopLevelFolder)
                || user.ObjectType == UserType.MicrosoftTeam)
            {
                return null;
            }

            string topFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);

            string id = string.Empty;
            if (listDetail != null && !string.IsNullOrEmpty(listDetail.Id))
            {
                // With a document library, its id becomes the first path segment. For example,
                // separator + lib + separator + importName.
                id = ScanConstants.OutputDirectorySeparatorCharacter + listDetail.Id;
            }

            var topFolderId = id + ScanConstants.OutputDirectorySeparatorCharacter
                              + user.ImportName;

            // When multiple sources are allowed, the export name is appended, so that each source
            // gets its own top folder id.
            if (configuration.IsMultipleSourceAllowed)
            {
                topFolderId = topFolderId + ScanConstants.OutputDirectorySeparatorCharacter + user.ExportName;
            }

            ItemResultExport result = ItemExporterBase.GetItemResultExport(
                configuration,
                topFolderId,
                user.ImportName,
                MessageType.Document);

            result.Details = string.Format("Transform combined data with root level folder '{0}'", topFolder);

            DocumentItemExporter exporter = new DocumentItemExporter(configuration, user, topFolderId);
            InternalDocument output = exporter.CreateTopLevelDocument(streamType, listDetail);

            // The exporter and the result are saved before the success count goes up, so the
            // statistics only count documents that were saved.
            exporter.Save(statistics, true);
            result.Save();
            statistics.DocumentExportSuccess++;

            Logger.Debug("Create root level folder " + topFolder);

            if (monitor != null)
            {
                // The monitor is optional. The top-level folder is reported with size 0.
                monitor.CheckImport(topFolderId, 0, statistics, MessageType.Document);
            }

            return output;
        }

        /// <summary>
        /// Represents OperationResource information of network connections.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NETRESOURCE
        {
            /// <summary>
            /// Scope of the structure. Can be set to the values listed in the RESOURCE_* constants.
            /// </summary>
            public ResourceScope dwScope;

            /// <summary>
            /// Resource type. Can be set to the values listed in the RESOURCETYPE_* constants.
            /// </summary>
            public ResourceType dwType;

            /// <summary>
            /// Display options for the network object in a browsing user interface. Can be set to the values listed in the RESOURCEDISPLAYTYPE_* constants.
            /// </summary>
            public ResourceDisplayType dwDisplayType;

            /// <summary>
            /// Usage flags for the resource. Can be set to the values listed in the RESOURCEUSAGE_* constants.
            /// </summary>
            public ResourceUsage dwUsage;

            /// <summary>
            /// Pointer to a string that contains the name of a local device. For connections that do not involve device redirection, set this member to NULL.
            /// If the lpLocalName member is non-NULL, the provider checks for a connection to the device using the name provided. If the device's connection name does not match the name provided, the provider returns an error, and does not add a connection.
            /// If the local name or remote name specified (or both) in the lpLocalName and lpRemoteName members are already in use, the provider will return an error, but will present an option to remember the connection (see CONNECT_UPDATE_PROFILE) even in failure cases.  For this reason, it is better to specify a valid local and valid remote name when calling WNetAddConnection2.
            /// You can expect to return ERROR_ALREADY_ASSIGNED if the local name or remote name is already a name in your profile.
            /// </summary>
            public string lpLocalName;

            /// <summary>
            /// Pointer to a null-terminated string that contains a network name. Although all providers do not support UNC naming, a provider can, at its discretion, use the TCP/IP machine[\path] format. This same name will be returned by the WNetGetConnection function.
            /// This is not an optional parameter: you must pass in a valid network name. Otherwise, if the device is already connected to a remote resource, the user will have to re-attach in order to see the list of network devices.
            /// </summary>
            public string lpRemoteName;


            /// <summary>
            ///  Pointer to a null-terminated string that contains a comment supplied by the network provider. This member is set by the operating system, and any value supplied by the provider is ignored.
            /// </summary>
            public string lpComment;

            /// <summary>
            /// Pointer to a null-terminated string that contains the name of the provider of the network resource. This member is set by the operating system, and any value supplied by the provider is ignored.
            /// </summary>
            public string lpProvider;
        }

        /// <summary>
        /// The <c>ResourceScope</c> enumeration contains values that specify the scope of a network enumeration (WNetOpenEnum function).
        /// </summary>
        public enum ResourceScope
        {

            /// <summary>
            /// Enumerate currently connected resources.
            /// </summary>
            RESOURCE_CONNECTED = 0x00000001,

            /// <summary>
            /// Enumerate all resources on the network.
            /// </summary>
            RESOURCE_GLOBALNET = 0x00000002,

            /// <summary>
            /// Enumerate remembered (persistent) connections.
            /// </summary>
            RESOURCE_REMEMBERED = 0x00000003,

            /// <summary>
            /// Enumerate recently used connections.
            /// </summary>
            RESOURCE_RECENT = 0x00000004,

            /// <summary>
            /// Enumerate resources in the network context.
            /// </summary>
            RESOURCE_CONTEXT = 0x00000005

        }

        /// <summary>
        /// The <c>ResourceType</c> enumeration contains values that specify the type of a network resource. The WNetOpenEnum and WNetEnumResource functions use this enumeration.
        /// </summary>
        public enum ResourceType
        {
            /// <summary>
            /// Native RESOURCETYPE values. The field is left at 0 (ANY) when the struct is built in
            /// EnsureUncAvailability.
            /// </summary>
            RESOURCETYPE_ANY = 0x00000000,
            RESOURCETYPE_DISK = 0x00000001,
            RESOURCETYPE_PRINT = 0x00000002,
            RESOURCETYPE_RESERVED = 0x00000003
        }

        /// <summary>
        /// The <c>ResourceDisplayType</c> enumeration contains values that specify how to display network resources.
        /// </summary>
        public enum ResourceDisplayType
        {
            /// <summary>
            /// The method used to display the object does not matter.
            /// </summary>
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,

            /// <summary>
            /// Display the object as a domain.
            /// </summary>
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,

            /// <summary>
            /// Display the object as a server.
            /// </summary>
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,

            /// <summary>
            /// Display the object as a share.
            /// </summary>
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,


            /// <summary>
            /// Display the object as a file.
            /// </summary>
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,

            /// <summary>
            /// Display the object as a group.
            /// </summary>
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,

            /// <summary>
            /// Display the object as a network provider.
            /// </summary>
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,

            /// <summary>
            /// Display the object as a root object.
            /// </summary>
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,

            /// <summary>
            /// Display the object as an administrative share.
            /// </summary>
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,

            /// <summary>
            /// Display the object as a directory.
            /// </summary>
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,

            /// <summary>
            /// Display the object as a tree.
            /// </summary>
            RESOURCEDISPLAYTYPE_TREE = 0x0000000a,

            /// <summary>
            /// Display the object as a Novell directory service container.
            /// </summary>
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b
        }

        /// <summary>
        /// The <c>ResourceUsage</c> enumeration contains values that specify the usage characteristics of a network resource (NETRESOURCE structure).
        /// </summary>
        public enum ResourceUsage
        {
            /// <summary>
            /// The resource can be connected to.
            /// </summary>
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,

            /// <summary>
            /// The resource is a container.
            /// </summary>
            RESOURCEUSAGE_CONTAINER = 0x00000002,

            /// <summary>
            /// The RESOURCEUSAGE_CONNECTABLE flag must be set when setting the RESOURCEUSAGE_NOLOCALDEVICE flag.
            /// 
            /// A connection made to this container will never be a local device connection, and no local device should be assigned.
            /// 
            /// When the RESOURCE_REMEMBERED flag is used with WNetEnumResource, this flag indicates that the connection is not to be restored automatically.
            /// </summary>
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,

            /// <summary>
            /// Reserved.
            /// </summary>
            RESOURCEUSAGE_SIBLING = 0x00000008,

            /// <summary>
            /// Indicates that this is one of the attached resources returned as part of a NetLogon reply.
            /// </summary>
            RESOURCEUSAGE_ATTACHED = 0x00000010,

            /// <summary>
            /// Combines the RESOURCEUSAGE_CONNECTABLE, RESOURCEUSAGE_CONTAINER, and RESOURCEUSAGE_ATTACHED flags with a value of 0x00000013.
            /// 
            /// The RESOURCEUSAGE_ALL value does not include the RESOURCEUSAGE_RESERVED flag.
            /// </summary>
            RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED)

        }


    }
}

/*
 * Builds a SHA-1 fingerprint of a file or directory from its access rules and a timestamp, so a
 * change in either gives a different string. ComputeFingerprint first tries the variant that
 * resolves the owner and leaves out the owner's rules. If that variant throws anywhere, it falls
 * back to the variant that keeps every rule and swallows its own errors. Both variants sort the
 * rules by account name, skip the accounts excluded in the configuration, and reduce each
 * remaining rule to the account name followed by "(F)", "(W)" or "(R)".
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Pri.LongPath;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// Extension methods computing a change fingerprint of a file system item.计算文件系统项的变更指纹
    /// </summary>
    internal static class FileSecurityHasher
    {
        #region ー Functions ー
        /// <summary>
        /// Gets a composite version hash string in order to avoid unnecessary refactoring of files.获取组合版本哈希字符串，以避免对文件进行不必要的重构
        /// This method uses the file's attributes and permissions.此方法使用文件的属性和权限
        /// </summary>
        /// <returns>The composite file version.复合文件版本</returns>
        /// <param name="file">File information.文件信息</param>
        /// <param name="configuration">Migration configuration.迁移配置</param>
        public static String ComputeFingerprint(this FileSystemInfo file, Configuration configuration)
        {
            StringBuilder sbTemp = new StringBuilder();

            try
            {
                // The owner-aware variant has no catch of its own. Append runs only after it
                // returns, so a throw leaves the builder empty for the fallback below.
                sbTemp.Append(FileSecurityHasher.GetCacheVersionHashStringByFileSDDLAndTicks(configuration, file));
            }
            catch
            {
                sbTemp.Append(FileSecurityHasher.GetCacheVersionHashStringByFileSDDL(configuration, file));
            }

            // The tick count is appended even when it is 0. For example, the rules text
            // "DOMAIN\ann(R)" plus ticks 5000 hashes the string "DOMAIN\ann(R)5000", so a
            // timestamp change alters the fingerprint even when the rules are unchanged.
            sbTemp.Append(FileSecurityHasher.GetFileTicks(file));

            return StringUtil.SHA1(sbTemp.ToString());
        }

        /// <summary>
        /// Gets the file hash appending it's last modified ticks.获取文件的哈希，并附加其上次修改的滴答声
        /// </summary>
        /// <returns>The file ticks.</returns>
        /// <param name="file">File.</param>
        private static long GetFileTicks(FileSystemInfo file)
        {
            try
            {
                // Last write time is tried first. Creation time is used only if reading the last
                // write time throws, and 0 is returned if both fail.
                return file.LastWriteTime.Ticks;
            }
            catch (System.Exception) { }

            try
            {
                return file.CreationTime.Ticks;
            }
            catch (System.Exception) { }

            return 0;
        }

        /// <summary>
        /// Gets the file SDDL hash.得到文件SDDL散列
        /// </summary>
        /// <returns>The file SDD lash.</returns>
        /// <param name="configuration">Migration configuration.迁移配置</param>
        /// <param name="file">File.</param>
        private static String GetCacheVersionHashStringByFileSDDL(Configuration configuration, FileSystemInfo file)
        {
            StringBuilder sbTemp = new StringBuilder();

            try
            {
                FileSystemSecurity fileSD;
                // The directory attribute decides which API reads the security descriptor, since
                // directories and files use different calls.
                if ((File.GetAttributes(file.FullName) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                {
                    fileSD = Directory.GetAccessControl(file.FullName);
                }
                else
                {
                    fileSD = File.GetAccessControl(file.FullName);
                }

                // Passing true twice includes both explicit and inherited rules, and identities
                // come back as account names rather than SIDs.
                AuthorizationRuleCollection acl = fileSD.GetAccessRules(true, true, typeof(NTAccount));
                // The rule collection is copied into an array so that LINQ can sort it. Sorting by
                // account name keeps the text the same whatever order the rules are stored in.
                AuthorizationRule[] acr = new AuthorizationRule[acl.Count];
                acl.CopyTo(acr, 0);

                foreach (FileSystemAccessRule farRule in acr.OrderBy(fileSystemAccessRule => fileSystemAccessRule.IdentityReference.Value))
                {
                    // Excluded accounts are matched without regard to case.
                    if (configuration.DocumentsExcludedActiveDirectoryAccounts.Contains(farRule.IdentityReference.Value, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Rights are checked in order of precedence: full control first, then any
                    // write-type right, then read. For example, Modify|Synchronize fails the
                    // FullControl test but passes the Modify test, giving "(W)". A rule matching
                    // none of these adds nothing. Allow and deny rules produce the same text.
                    if ((farRule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                    {
                        sbTemp.Append(farRule.IdentityReference);
                        sbTemp.Append("(F)");
                    }
                    else
                        if (((farRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        || ((farRule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                        || ((farRule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify))
                    {
                        sbTemp.Append(farRule.IdentityReference);
                        sbTemp.Append("(W)");
                    }
                    else
                        if (((farRule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                        || ((farRule.FileSystemRights & FileSystemRights.ReadData) == FileSystemRights.ReadData))
                    {
                        sbTemp.Append(farRule.IdentityReference);
                        sbTemp.Append("(R)");
                    }
                }
            }
            catch { }

            return sbTemp.ToString();
        }

        /// <summary>
        /// Gets the file SDDL hash, leaving out the owner's rules.得到文件SDDL散列
        /// </summary>
        /// <returns>The file SDD lash.</returns>
        /// <param name="configuration">Migration configuration.迁移配置</param>
        /// <param name="file">File.</param>
        private static String GetCacheVersionHashStringByFileSDDLAndTicks(Configuration configuration, FileSystemInfo file)
        {
            StringBuilder sbTemp = new StringBuilder();

            FileSystemSecurity fileSD;
            if ((File.GetAttributes(file.FullName) & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                fileSD = Directory.GetAccessControl(file.FullName);
            }
            else
            {
                fileSD = File.GetAccessControl(file.FullName);
            }


            // The owner SID is translated to an account name so it can be compared with the rule
            // identities, which are also account names. If this translation throws,
            // ComputeFingerprint falls back to the variant that keeps all rules.
            IdentityReference user = fileSD.GetOwner(typeof(SecurityIdentifier)).Translate(typeof(NTAccount));

            AuthorizationRuleCollection acl = fileSD.GetAccessRules(true, true, typeof(NTAccount));
            AuthorizationRule[] acr = new AuthorizationRule[acl.Count];
            acl.CopyTo(acr, 0);

            foreach (FileSystemAccessRule farRule in acr.OrderBy(fileSystemAccessRule => fileSystemAccessRule.IdentityReference.Value))
            {
                // The owner's own rules are left out, compared without regard to case. As a
                // result, a change in the owner's rights alone does not alter this part of the
                // fingerprint.
                if (farRule.IdentityReference.Value.Equals(user.Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (configuration.DocumentsExcludedActiveDirectoryAccounts.Contains(farRule.IdentityReference.Value, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                if ((farRule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                {
                    sbTemp.Append(farRule.IdentityReference);
                    sbTemp.Append("(F)");
                }
                else
                    if (((farRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                    || ((farRule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                    || ((farRule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify))
                {
                    sbTemp.Append(farRule.IdentityReference);
                    sbTemp.Append("(W)");
                }
                else
                    if (((farRule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                    || ((farRule.FileSystemRights & FileSystemRights.ReadData) == FileSystemRights.ReadData))
                {
                    sbTemp.Append(farRule.IdentityReference);
                    sbTemp.Append("(R)");
                }
            }

            // There is no try block here, so an exception raised while reading attributes or rules
            // propagates to ComputeFingerprint.
            return sbTemp.ToString();
        }
        #endregion
    }
}

/*
 * Classifies MIME types for migration: fixed lists name Google-native formats, and helper methods
 * check a type against them, partly depending on the import platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;

namespace mireza.Migration.Google
{
    public static class MimeTypesHelper
    {
        public static List<string> GoogleMimeTypes = new List<string>()
        {
            "application/vnd.google-apps.document",
            "application/vnd.google-apps.presentation",
            "application/vnd.google-apps.spreadsheet",
            "application/vnd.google-apps.form",
        };

        /// <summary>
        /// Same as GoogleMimeTypes without the presentation type, so IsGoogleDocMimeTypes returns
        /// false for presentations.
        /// </summary>
        public static List<string> GoogleDocMimeTypes = new List<string>()
        {
            "application/vnd.google-apps.document",
            "application/vnd.google-apps.spreadsheet",
            "application/vnd.google-apps.form",
        };

        public static List<string> UnmigratableGoogleMimeTypes = new List<string>()
        {
            "application/vnd.google-apps.script",
            "application/vnd.google-apps.map",
        };

        public static List<string> UncopyableToGoogleMimeTypes = new List<string>()
        {
            "application/vnd.google-apps.shortcut",
        };

        /// <summary>
        /// Null or empty types count as migratable, and script and map types are unmigratable for
        /// every platform. For a Google import, any type starting with application/vnd.google-apps,
        /// the shortcut included, is also unmigratable, e.g. a Google document.
        /// </summary>
        public static bool IsUnmigratableGoogleMimeTypes(string mimeType, MigrationPlatformImport platformImport)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                return false;
            }
            if (UnmigratableGoogleMimeTypes.Contains(mimeType))
            {
                return true;
            }

            if (PlatformHelper.IsGoogleImport(platformImport))
            {
                if (UncopyableToGoogleMimeTypes.Contains(mimeType))
                {
                    return true;
                }

                if (mimeType.StartsWith("application/vnd.google-apps"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match against GoogleDocMimeTypes; null returns false.
        /// </summary>
        public static bool IsGoogleDocMimeTypes(string mimeType)
        {
            return GoogleDocMimeTypes.Contains(mimeType);
        }

    }
}

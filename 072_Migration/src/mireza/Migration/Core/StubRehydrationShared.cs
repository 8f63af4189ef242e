/*
 * Rebuilds the full MIME content of an archived stub message. Depending on the archive type,
 * identifiers are read from the stub's extended MAPI properties and passed to StubRehyrator to
 * download MSG bytes. Those bytes are parsed and run through MsgUtil.ConvertToMime. Missing
 * identifiers yield null rather than an error, while download failures are logged and rethrown.
 */
using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class StubRehydrationShared
    {
        private static readonly Logger Log = LogManager.GetLogger("SharedStubRehydration");

        /// <summary>
        /// url, apiKey, timeout and retry are only forwarded to StubRehyrator.GetStubMimeBytes.
        /// </summary>
        public static byte[] RehyrateA2AStub(
            string userId, 
            string url, 
            string apiKey, 
            int timeout,
            int retry,
            List<ExtendedMapiProperty> mapiProperties, 
            string messageClass, 
            StubArchiveType archiveType)
        {
            // archiveId stays null for A2ALegacy, so only the saveset ID is sent for that type.
            string saveSetId = null; string archiveId = null;

            switch (archiveType)
            {
                case StubArchiveType.A2ALegacy:
                    saveSetId = RtvMapiPropVal(
                        mapiProperties, 
                        ExtendedMapiPropertyDefinitions.EasSavesetId, 
                        new string[] { "00020329-0000-0000-C000-000000000046", "e1d3502d-e198-441f-976e-558ff49fafdf" });
                    // A null message class is rejected before EndsWith runs, and the suffix test
                    // is case-sensitive.
                    if (string.IsNullOrEmpty(saveSetId) || messageClass == null || !messageClass.EndsWith("FILE")) // last check is to rule out journal messages
                    {
                        Log.Debug("Message not Rehydratable, doesn’t have a Saveset ID");
                        return null;
                    }
                    break;
                case StubArchiveType.A2ACompliance:
                    saveSetId = RtvMapiPropVal(
                         mapiProperties,
                         ExtendedMapiPropertyDefinitions.EvSavesetId,
                         new string[] { "e1d3502d-e198-441f-976e-558ff49fafdf" });
                    // Compliance stubs need both IDs, each matched only under the single
                    // property-set GUID listed.
                    archiveId = RtvMapiPropVal(
                         mapiProperties,
                         ExtendedMapiPropertyDefinitions.EvArchiveId,
                         new string[] { "e1d3502d-e198-441f-976e-558ff49fafdf" });
                    // SaveSetId / ArchiveId not available. Rare occasion in test evns
                    if (string.IsNullOrEmpty(saveSetId) || string.IsNullOrEmpty(archiveId))
                    {
                        Log.Debug("Message not Rehydratable, doesn’t have a Saveset ID or Archive Id");
                        return null;
                    }
                    break;
                case StubArchiveType.Enterprise:
                    // For Enterprise stubs the shortcut property serves as the saveset ID and the
                    // MD5 property as the archive ID.
                    saveSetId = RtvMapiPropVal(
                        mapiProperties,
                        ExtendedMapiPropertyDefinitions.S1ExShortcut,
                        new string[] { "00020329-0000-0000-C000-000000000046", "e1d3502d-e198-441f-976e-558ff49fafdf" });
                    archiveId = RtvMapiPropVal(
                         mapiProperties,
                        ExtendedMapiPropertyDefinitions.S1ExMD5,
                        new string[] { "00020329-0000-0000-C000-000000000046", "e1d3502d-e198-441f-976e-558ff49fafdf" });
                    if (string.IsNullOrEmpty(saveSetId) || string.IsNullOrEmpty(archiveId))
                    {
                        Log.Debug("Message not Rehydratable, doesn’t have a Saveset ID or Archival ID");
                        return null;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid ArchiveType, conversion not possible");
            }

            byte[] messageBytes;
            try
            {
                Log.Debug("Getting bytes for SaveSetId :{0}, ArchiveId:{1}", saveSetId, archiveId);
                messageBytes = StubRehyrator.GetStubMimeBytes(url, apiKey, timeout, retry, saveSetId, archiveId);
                Log.Debug("Successfully pulled bytes for SaveSetId :{0}, ArchiveId:{1}", saveSetId, archiveId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed getting bytes for SaveSetId :{0}, ArchiveId:{1}, Cause: {2}", saveSetId, archiveId, ex.Message);
                // Rethrown after logging, so callers can tell a failed download apart from the
                // null returned for stubs that cannot be rehydrated.
                throw;
            }
            // The downloaded bytes are parsed as an MSG message, not MIME, then converted.
            // ConvertToMime also normalizes Content-IDs and RTF along the way.
            using (var mgMs = new System.IO.MemoryStream(messageBytes))
                return MsgUtil.ConvertToMime(new Independentsoft.Msg.Message(mgMs)).GetBytes();

        }

        /// <summary>
        /// Finds the first property whose name equals propName exactly (case-sensitive) and whose
        /// GUID matches any entry of guid, ignoring case. It returns that property's value as text,
        /// or null when nothing matches.
        /// </summary>
        private static string RtvMapiPropVal(IEnumerable<ExtendedMapiProperty> mapiProps, string propName, string[] guid)
        {
            var templatePropName = propName;
            var templateGuid = guid;

            string prop = null;

            // When several properties match, their order in the list decides which value is
            // returned.
            var mapiProp = mapiProps.FirstOrDefault(m => templatePropName.Equals(m.PropertyName.Name) && templateGuid.Contains(m.PropertyName.Guid, StringComparer.OrdinalIgnoreCase));

            if (mapiProp != null)
                prop = mapiProp.Value.ToString();

            return prop;
        }
    }
}

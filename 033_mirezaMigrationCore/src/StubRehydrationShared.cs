/*
 * Rebuilds the full message behind an archive stub. The archive type selects which MAPI properties
 * supply the saveset and archive ids, and the method returns null if they are missing. Otherwise
 * StubRehyrator fetches the stored bytes, which are parsed as an MSG message and converted to MIME
 * bytes through MsgUtil.ConvertToMime.
 */
using NLog;
using mireza.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core
{
  public static class StubRehydrationShared
  {
    static readonly Logger Log = LogManager.GetLogger(nameof(StubRehydrationShared));

    public static byte[] RehyrateA2AStub(string userId, string url, string apiKey, int timeout, int retry, List<ExtendedMapiProperty> mapiProperties, string messageClass, StubArchiveType archiveType)
    {
      string saveSetId = null;
      string archiveId = null;
      switch (archiveType)
      {
        case StubArchiveType.EV:
          // Both ids are looked up by name under the literal property set given here.
          saveSetId = GetMapiPropertyStringValue(mapiProperties, ExtendedMapiPropertyDefinitions.EvSavesetId, "8C30");
          archiveId = GetMapiPropertyStringValue(mapiProperties, ExtendedMapiPropertyDefinitions.EvArchiveId, "8C30");
          if (string.IsNullOrEmpty(saveSetId) || string.IsNullOrEmpty(archiveId))
          {
            Log.Debug("Not EVOD stub or EvSavesetId/EvArchiveId not provided");
            return null;
          }
          break;
        case StubArchiveType.EAS:
          saveSetId = GetMapiPropertyStringValue(mapiProperties, ExtendedMapiPropertyDefinitions.EasSavesetId, ExtendedMapiPropertyDefinitions.PropertySetPublicStrings);
          // EAS needs only the saveset id, so archiveId stays null. It also requires a message
          // class ending in MANAGEDBY_EAS.AR, so a null class counts as not a stub.
          if (string.IsNullOrEmpty(saveSetId) || messageClass == null || !messageClass.EndsWith("MANAGEDBY_EAS.AR"))
          {
            Log.Debug("Not EASA stub or EasSaveSetId not provided or whole message not present");
            return null;
          }
          break;
        case StubArchiveType.S1:
          // The shortcut and MD5 properties are taken as saveset and archive ids, in the public
          // strings property set that GetDefaultExtendedMapiPropertyNames requests them from.
          saveSetId = GetMapiPropertyStringValue(mapiProperties, ExtendedMapiPropertyDefinitions.S1ExShortcut, ExtendedMapiPropertyDefinitions.PropertySetPublicStrings);
          archiveId = GetMapiPropertyStringValue(mapiProperties, ExtendedMapiPropertyDefinitions.S1ExMD5, ExtendedMapiPropertyDefinitions.PropertySetPublicStrings);
          if (string.IsNullOrEmpty(saveSetId) || string.IsNullOrEmpty(archiveId))
          {
            Log.Debug("Not S1Ex stub or S1ExShortcut/S1ExMD5 not provided");
            return null;
          }
          break;
        default:
          throw new ArgumentOutOfRangeException("Unknown stub type");
      }

      byte[] emailBytes;
      // Fetch failures are logged with both ids and rethrown unchanged, so callers see the
      // original exception.
      try
      {
        Log.Debug("Getting bytes for original email saveSetId:{0} and archiveId:{1}", saveSetId, archiveId);
        emailBytes = StubRehyrator.GetStubMimeBytes(url,apiKey, timeout, retry, saveSetId, archiveId);
        Log.Debug("Returning original email saveSetId:{0} and archiveId:{1}", saveSetId, archiveId);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error during getting original for stub:saveSetId:{0} and archiveId:{1}. {2}", saveSetId, archiveId, ex.Message);
        throw;
      }

      // The fetched bytes must form an MSG file. The MIME conversion also wraps attachment content
      // ids in angle brackets and strips language and font codes from RTF bodies.
      using (var stream = new MemoryStream(emailBytes))
      {
        Independentsoft.Msg.Message originalMessage = new Independentsoft.Msg.Message(stream);
        var result = MsgUtil.ConvertToMime(originalMessage);
        return result.GetBytes();
      }
    }

    /// <summary>
    /// Returns the value of the first property whose name matches exactly and whose set GUID
    /// matches any of guids, ignoring case, as text via ToString. Returns null when no property
    /// matches.
    /// </summary>
    static string GetMapiPropertyStringValue(IEnumerable<ExtendedMapiProperty> mapiProperties, string propertyName, params string[] guids)
    {
      string value = null;
      var mapiProperty = mapiProperties
        .FirstOrDefault(p => propertyName.Equals(p.PropertyName.Name) &&
                             guids.Contains(p.PropertyName.Guid, StringComparer.OrdinalIgnoreCase));
      if (mapiProperty != null)
      {
        value = mapiProperty.Value.ToString();
      }

      return value;
    }
  }
}

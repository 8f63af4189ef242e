using System.Globalization;
using System.Text.RegularExpressions;
using mireza.Common;
namespace mireza.Migration.Notes;

/// <summary>
/// Maps a Notes "$TimeZone" value ("Z=5 DST=1 ... ZN=Eastern") to a time zone. Notes counts the
/// zone offset west of UTC, so Z=5 is UTC-5; quarter hours come as Z=-5.5 or with ZX.
/// </summary>
internal static class NotesTimeZoneUtils
{
    public static TimeZoneDetail GetTimeZone(string notesTimeZone)
    {
        if (string.IsNullOrEmpty(notesTimeZone)) return null;
        var match = Regex.Match(notesTimeZone, @"(?:^|\s)Z=(-?\d+(?:\.\d+)?)");
        if (!match.Success) return null;
        if (!double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var westOffset)) return null;
        var offset = -westOffset;
        if (!TimeZoneUtil.OffsetMap.ContainsKey(offset)) return null;
        var olsonKey = TimeZoneUtil.OffsetMap[offset];
        return TimeZoneUtil.OlsonMap.ContainsKey(olsonKey) ? TimeZoneUtil.OlsonMap[olsonKey] : null;
    }
}

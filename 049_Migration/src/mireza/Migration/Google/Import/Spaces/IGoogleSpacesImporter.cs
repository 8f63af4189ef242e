/*
 * Imports spaces and their messages by exported ids. Separate initialize and finalize calls take
 * an InternalO365Group. Message import needs the channel id and a private flag.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.Google.Import.Spaces
{
  public interface IGoogleSpacesImporter
  {
    void ImportGoogleSpaces(List<string> exportedIds);

    void ImportSpaceMessages(string channelId, bool isPrivate, List<string> exportedChatMessageIds);

    void InitializeSpaceImport(InternalO365Group group);

    void FinalizeSpaceImport(InternalO365Group group);
  }
}

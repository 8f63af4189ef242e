/*
 * Declares the import of a Microsoft 365 group: processing a group, importing team channel
 * messages, and a map of channels.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IO365GroupImporter
   {
      Dictionary<string, string> Channels { get; }
      InternalO365Group ProcessGroup(InternalSystemGroup internalSystemGroup);
      void ProcessTeamChannelMessages(MicrosoftTeamChannelMessageArgs microsoftTeamChannelMessagesArgs);
   }
}

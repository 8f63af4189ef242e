/*
 * Checks whether a folder name is reserved and lists every reserved folder.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
   public interface IReservedFolderService
   {
      bool IsReservedFolderName(string folderName);
      IList<string> GetReservedFolders();
   }
}

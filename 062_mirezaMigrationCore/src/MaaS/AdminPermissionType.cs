namespace mireza.Migration.Core.MaaS
{
   /// <summary>
   /// Bit values can be combined, so 3 means both DIRECTORY_SERVICE and DRIVE_READONLY. The
   /// Google service factory keeps one client per address, side and permission set.
   /// </summary>
   public enum AdminPermissionType
   {
      None = 0,
      DIRECTORY_SERVICE = 1 << 0,
      DRIVE_READONLY = 1 << 1,
      /// <summary>Reading the domain's Drive settings (sharing policy) is read-only Drive access.</summary>
      DriveReportsAccess = DRIVE_READONLY,
      /// <summary>Not known when the client is made: the plain client of the address.</summary>
      Unknown = 1 << 2,
      /// <summary>Finding owners and changing ownership of files found on the way.</summary>
      Discovery = 1 << 3,
      /// <summary>The permission the caller's context already holds.</summary>
      Context = 1 << 4,
      Full = DIRECTORY_SERVICE | DRIVE_READONLY | Discovery
   }
}

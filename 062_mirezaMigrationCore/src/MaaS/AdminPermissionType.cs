namespace mireza.Migration.Core.MaaS
{
   /// <summary>
   /// Bit values 1 and 2 can be combined, so 3 means both permissions.
   /// </summary>
   public enum AdminPermissionType
   {
      NONE = 0,
      DIRECTORY_SERVICE = 1 << 0,
      DRIVE_READONLY = 1 << 1
   }
}

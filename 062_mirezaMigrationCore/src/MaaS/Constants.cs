namespace mireza.Migration.Core.MaaS
{
   public static class Constants
   {
      public static class EnvironmentVariables
      {
         /// <summary>
         /// nameof makes each value equal its constant's name, so renaming a constant changes the
         /// variable name it stands for.
         /// </summary>
         public const string MIGRATION_ID = nameof(MIGRATION_ID);
         public const string PUBLISH_MIGRATION_ITEM_COMPLETED_EVENT = nameof(PUBLISH_MIGRATION_ITEM_COMPLETED_EVENT);
         /// <summary>"true" when the service runs the export of a deprovisioning (the items are published to the metadata service).</summary>
         public const string MAAS_DEPROVISIONING_EXPORT = nameof(MAAS_DEPROVISIONING_EXPORT);
      }
   }
}

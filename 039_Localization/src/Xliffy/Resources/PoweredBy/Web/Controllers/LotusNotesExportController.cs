namespace Xliffy.Resources.PoweredBy.Web.Controllers
{
    /// <summary>
    /// Generated key accessor for the LotusNotesExportController resource: each member is the
    /// "Resource.Key" name that the localization provider looks up, not the text itself.
    /// </summary>
    public static class LotusNotesExportController
    {
        public const string ResourceName = nameof(LotusNotesExportController);

        public const string Item_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect =
            ResourceName + "." + nameof(Item_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect);

        public const string Advanced_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect =
            ResourceName + "." + nameof(Advanced_Updated_Successfully_An_Application_Pool_Recycle_May_Be_Required_In_Order_To_Take_Affect);
    }
}

using System.ComponentModel.DataAnnotations;
using ObbeNo.Domain;
using ObbeNo.Localization.Attributes;



namespace ObbeNo.Web.Models.Configuration
{
    /// <summary>
    /// Adds nothing over its base; it exists to give the export model a distinct advanced settings
    /// type.
    /// </summary>
    public class ExchangeExportAdvancedNewModel : BaseOfficeExchangeAdvancedExportModel
    {
        #region CTORS

        public ExchangeExportAdvancedNewModel() : base() { }

        #endregion

    }
}

/*
 * Export-side advanced Exchange settings that add nothing to BaseOfficeExchangeAdvancedExportModel
 * beyond a constructor calling its base.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain;
using PoweredBy.Localization.Attributes;



namespace PoweredBy.Web.Models.Configuration
{
    public class ExchangeExportAdvancedNewModel : BaseOfficeExchangeAdvancedExportModel
    {
        #region CTORS

        public ExchangeExportAdvancedNewModel() : base() { }

        #endregion

    }
}

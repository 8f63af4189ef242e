/*
 * Import-side advanced Exchange settings that add only a base-calling constructor to
 * BaseOfficeExchangeImportAdvancedModel.
 */
using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain;
using PoweredBy.Localization.Attributes;



namespace PoweredBy.Web.Models.Configuration
{
    public class ExchangeImportAdvancedModel : BaseOfficeExchangeImportAdvancedModel
    {
        #region CTORS

        public ExchangeImportAdvancedModel() : base() { }

        #endregion

    }
}

/*
 * Extends the base Office/Exchange import settings with an O365Plan value mapped to the
 * Office365PlanOption configuration key.
 */
using System.Runtime.CompilerServices;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class OfficeImport : BaseOfficeExchangeImport
	{
		[ConfigurationMap("Office365PlanOption")]
		public O365Plan Office365PlanOption {get;set;}
	}
}

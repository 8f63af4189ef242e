/*
 * Names each Exchange release, plus PST archives, as a source kind with display text held in its
 * Description attribute.
 */
namespace PoweredBy.Web.Common
{
    using System.ComponentModel;

    public enum ExchangeVersion
    {
        [Description("Microsoft Exchange 2007")]
        MicrosoftExchange2007 = 2,

        [Description("Microsoft Exchange 2010")]
        MicrosoftExchange2010 = 3,

        [Description("Microsoft Exchange 2013")]
        MicrosoftExchange2013 = 4,

        /// <summary>
        /// Values don't follow declaration order: this is 6, while PstArchives below is 5.
        /// </summary>
        [Description("Microsoft Exchange 2016")]
        MicrosoftExchange2016 = 6,

        [Description("Pst Archives")]
        PstArchives = 5
    }
}

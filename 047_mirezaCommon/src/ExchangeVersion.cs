using System.ComponentModel;

namespace mireza.Common
{
    /// <summary>
    /// The values are not chronological: PstArchives is 5, between 2013 (4) and 2016 (6). Keep the
    /// existing numbers because stored values depend on them.
    /// </summary>
    public enum ExchangeVersion
    {
        [Description("Microsoft Exchange 2007")]
        MicrosoftExchange2007 = 2,

        [Description("Microsoft Exchange 2010")]
        MicrosoftExchange2010 = 3,

        [Description("Microsoft Exchange 2013")]
        MicrosoftExchange2013 = 4,

        [Description("Microsoft Exchange 2016")]
        MicrosoftExchange2016 = 6,

        [Description("Microsoft Exchange 2019")]
        MicrosoftExchange2019 = 7,

        [Description("Pst Archives")]
        PstArchives = 5,
        [Description("Microsoft Office 365")]
        Office365 = 8,

        // EWS request schema versions (Configuration.ExchangeWsRequestVersion[Export]), added by the
        // exchange helper for 026 ExchangeVersionMapper, which maps them to Independentsoft
        // RequestServerVersion; the values are new and do not collide with the products above.
        [Description("Exchange 2010")]
        Exchange2010 = 20,

        [Description("Exchange 2010 SP1")]
        Exchange2010Sp1 = 21,

        [Description("Exchange 2010 SP2")]
        Exchange2010Sp2 = 22,

        [Description("Exchange 2013")]
        Exchange2013 = 23,

        [Description("Exchange 2013 SP1")]
        Exchange2013Sp1 = 24
    }

}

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
        Office365 = 8
    }

}

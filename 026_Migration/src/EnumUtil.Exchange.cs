using Independentsoft.Exchange;

namespace mireza.Common
{
    public static partial class EnumUtil
    {
        /// <summary>
        /// The EWS schema name of a server version, as written in the Version attribute of a
        /// RequestServerVersion header ("Exchange2010_SP2"). Exchange 2019 speaks the 2016 schema.
        /// </summary>
        public static string ParseRequestServerVersion(RequestServerVersion version)
        {
            switch (version)
            {
                case RequestServerVersion.Exchange2010SP1:
                    return "Exchange2010_SP1";
                case RequestServerVersion.Exchange2010SP2:
                    return "Exchange2010_SP2";
                case RequestServerVersion.Exchange2019:
                    return "Exchange2016";
                default:
                    return version.ToString();
            }
        }
    }
}

namespace mireza.Migration.Core.LicenseV2
{
    /// <summary>
    /// Body of a request to the licence service's data endpoint (ServerLicenseVerifier.DataEndpoint),
    /// sent as camel-case JSON: what is asked (Event "data" for the licence's data, "user" when a
    /// user's migration starts) and for which key, domain, platforms and user.
    /// </summary>
    public class DataRequest
    {
        public string Event { get; set; }
        public string Key { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string UserId { get; set; }
        public string StableId { get; set; }
        public string ExportType { get; set; }
        public string ImportType { get; set; }
        public bool IsDesktop { get; set; }
    }
}

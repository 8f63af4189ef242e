namespace PoweredBy.MasterService.CoExistence
{
    /// <summary>
    /// A contact sent to the co-existence PowerShell scripts (the "contacts" parameter).
    /// </summary>
    public class MailContact
    {
        public string Name { get; set; }

        public string Email { get; set; }
    }
}

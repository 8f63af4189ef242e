namespace PoweredBy.Common.Models.VolumeCap
{
    /// <summary>
    /// The volume cap of an account as the licence service reports it: whether the account is
    /// capped, the cap and the document volume used so far, both in bytes.
    /// </summary>
    public class VolumeCapResponse
    {
        public bool Capped { get; set; }

        public long CapSize { get; set; }

        public long SizeDocuments { get; set; }
    }
}

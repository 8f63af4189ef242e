namespace PoweredBy.Web.Models.DomainStatistics
{
    /// <summary>
    /// Count of migrations to one destination platform.
    /// </summary>
    public class DestinationPlatform
    {
        private string _name;
        private int _count;

        public string Name { get => _name; set => _name = value; }
        public int Count { get => _count; set => _count = value; }
    }
}

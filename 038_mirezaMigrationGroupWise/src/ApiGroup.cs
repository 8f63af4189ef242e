/*
 * Holds one group from the admin REST service. UrlPath joins domain, post office and name into the
 * relative path that member requests extend.
 */
namespace mireza.Migration.GroupWise {
  public class ApiGroup {
    #region Public Properties
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string PostOfficeName { get; set; }
    public string DomainName { get; set; }
    public string UrlPath { get {
        return $"domains/{DomainName}/postoffices/{PostOfficeName}/groups/{Name}";
      }
    }
    #endregion Public Properties
  }
}

/*
 * Holds one user or resource entry from the REST list endpoints. Its name, post office and domain
 * are joined into a dotted object reference.
 */
using System;

namespace mireza.Migration.GroupWise {
  public class ApiUser {
    #region Public Properties
    public string Id { get; set; }
    public string Name { get; set; }
    public string GivenName { get; set; }
    public string Surname { get; set; }
    public string PostOfficeName { get; set; }
    public string DomainName { get; set; }
    public string Type { get; set; }
    #endregion Public Properties
  }
}

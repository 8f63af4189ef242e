/*
 * Request body naming a trusted application, serialized to camel-case JSON on creation.
 */
namespace mireza.Migration.GroupWise {
  public class ApiTrustedApplication {
    #region Public Properties
    public string Name { get; set; }
    #endregion Public Properties
  }
}

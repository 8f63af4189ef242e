/*
 * Paging data of a REST list reply; a null NextId ends paging.
 */
namespace mireza.Migration.GroupWise {
  public class ResultInfo {
    #region Public Properties
    public string NextId { get; set; }
    #endregion Public Properties
  }
}

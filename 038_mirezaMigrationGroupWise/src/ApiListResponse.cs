/*
 * One page of a REST list reply: its items, plus ResultInfo holding the next-page id.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.GroupWise {
  public class ApiListResponse<T> {
    #region Public Properties
    public List<T> Object { get; set; }
    public ResultInfo ResultInfo { get; set; }
    #endregion Public Properties
  }
}

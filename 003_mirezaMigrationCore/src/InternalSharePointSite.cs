/*
 * Holds site-level data for a user: the document list's unique id plus lists of groups, list
 * fields and list views, each starting empty. Id is overridden with its own backing field and
 * marked as the primary key. ToString serializes the whole object to JSON.
 */
using System;
using System.Collections.Generic;

using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalSharePointSite : InternalBase
  {


    public InternalSharePointSite(Configuration configuration, string userId) : base(configuration,userId)
    {
    }
    private Guid _docuementListId;
    private List<OneDriveGroupCollection.Result> _sharePointGroups = new List<OneDriveGroupCollection.Result>();
    private List<SharePointFieldResourceCollection.Result> _sharePointFields = new List<SharePointFieldResourceCollection.Result>();
    private  List<SharePointViewCollection.Result> _sharePointListViews = new List<SharePointViewCollection.Result>();
    /// <summary>
    /// Guid.Empty until set.
    /// </summary>
    public Guid DocumentListUniqueId { set { _docuementListId = value; } get { return _docuementListId; } }

    public List<OneDriveGroupCollection.Result> SharePointGroups { get => _sharePointGroups; set => _sharePointGroups = value; }

    public List<SharePointFieldResourceCollection.Result> SharePointListFields { get => _sharePointFields; set => _sharePointFields = value; }

    public List<SharePointViewCollection.Result> SharePointListViews { get => _sharePointListViews; set => _sharePointListViews = value;   }

    /// <summary>
    /// Within this class, _id names this private field rather than the inherited _id that other
    /// derived classes assign, so the overridden Id reads and writes only here.
    /// </summary>
    private string _id;

    [PrimaryKey(true,false,false)]
    public override string Id { get => _id; set => _id = value; }

    public override string ToString()
    {
      return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
  }
}

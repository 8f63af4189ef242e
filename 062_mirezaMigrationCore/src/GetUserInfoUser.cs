/*
 * Plain data holder for one user record: eight public properties, each reading and writing its own
 * private field with no validation or conversion.
 */
namespace mireza.Migration.Core
{
  public class GetUserInfoUser
  {
    /// <summary>
    /// Unset fields keep the language defaults: id is 0, every string is null and both flags are
    /// false, so an unset Id reads the same as a real 0.
    /// </summary>
    private int id;

    private string sid;

    private string name;

    private string loginName;

    private string email;

    private string notes;

    private bool isSiteAdmin;

    private bool isDomainGroup;

    public int Id
    {
      get
      {
        return this.id;
      }
      set
      {
        this.id = value;
      }
    }

    public string Sid
    {
      get
      {
        return this.sid;
      }
      set
      {
        this.sid = value;
      }
    }

    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    public string LoginName
    {
      get
      {
        return this.loginName;
      }
      set
      {
        this.loginName = value;
      }
    }

    public string Email
    {
      get
      {
        return this.email;
      }
      set
      {
        this.email = value;
      }
    }

    public string Notes
    {
      get
      {
        return this.notes;
      }
      set
      {
        this.notes = value;
      }
    }

    public bool IsSiteAdmin
    {
      get
      {
        return this.isSiteAdmin;
      }
      set
      {
        this.isSiteAdmin = value;
      }
    }

    /// <summary>
    /// A plain flag set by whoever fills the record; nothing here ties it to IsSiteAdmin or checks
    /// the two together.
    /// </summary>
    public bool IsDomainGroup
    {
      get
      {
        return this.isDomainGroup;
      }
      set
      {
        this.isDomainGroup = value;
      }
    }
  }
}

/*
 * Describes a conference solution by a key object, a name and an icon URI string, each a virtual
 * property without validation.
 */
namespace mireza.Migration.Core
{
  public class InternalConferenceSolution
  {

    private InternalConferenceSolutionKey key;

    /// <summary>
    /// Nothing is initialized here, so all three properties start null.
    /// </summary>
    public InternalConferenceSolution ()
    {
    }

    public virtual InternalConferenceSolutionKey Key
    {
      get {
        return key;
      }
      set {
        key = value;
      }
    }

    private string name;

    public virtual string Name
    {
      get {
        return name;
      }
      set {
        name = value;
      }
    }

    private string iconUri;

    public virtual string IconUri
    {
      get {
        return iconUri;
      }
      set {
        iconUri = value;
      }
    }
  }
}

/*
 * Records one sharing link to notify about: the sharing user's email, the file URL and the file
 * title. Each instance gets a new GUID string id.
 */
using System;

namespace mireza.Migration.Core
{
  public class InternalSharingLinkNotification
  {
    private string _id;
    private string _eMail;
    private string _url;
    private string _title;
    public InternalSharingLinkNotification()
    {
      // Set through the property, so callers can later overwrite this generated id.
      this.Id = Guid.NewGuid().ToString();
    }

    public string Id { get => _id; set => _id = value; }
    public string SharingUserEmail { get => _eMail; set => _eMail = value; }
    public string FileUrl { get => _url; set => _url = value; }
    public string FileTitle { get => _title; set => _title = value; }
  }
}

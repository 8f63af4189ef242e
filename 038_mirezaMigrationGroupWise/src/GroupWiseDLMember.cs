/*
 * One row of a distribution-list export, where Type tells group rows from member rows. Group rows
 * fill only display name, address, address type and object type. Member rows also carry Group, the
 * owning list's email address, and address-book fields.
 */
using System;

namespace mireza.Migration.GroupWise {
  public class GroupWiseDLMember {

    public DLMemberType Type { get; set; }
    public string DisplayName { get; set; }
    public string Address { get; set; }
    public string AddressType { get; set; }

    public string Group { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Po { get; set; }
    public string Domain { get; set; }
    public string NetworkId { get; set; }
    public string UserId { get; set; }
    public string InternetDomain { get; set; }
    public string ObjectType { get; set; }
    public string GUID { get; set; }
    public string ExternalGUID { get; set; }
  }
}

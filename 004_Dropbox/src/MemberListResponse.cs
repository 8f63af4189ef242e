/*
 * Holds the member list that Newtonsoft.Json reads from the JSON key "members". It stays null when
 * that key is absent.
 */
using System.Collections.Generic;

internal sealed class MemberListResponse
{
    private List<MemberIdentity> members;

    [Newtonsoft.Json.JsonProperty("members")]
    public List<MemberIdentity> Members
    {
        get
        {
            return members;
        }

        set
        {
            members = value;
        }
    }
}

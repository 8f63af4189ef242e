using System.Linq;
using Microsoft.Kiota.Abstractions.Serialization;
using Newtonsoft.Json;
using ConversationMember = Microsoft.Graph.Models.ConversationMember;
using AadUserConversationMember = Microsoft.Graph.Models.AadUserConversationMember;
using MicrosoftAccountUserConversationMember = Microsoft.Graph.Models.MicrosoftAccountUserConversationMember;
using ChannelMember = mireza.Migration.Core.ChannelMember;

internal sealed partial class GraphServiceReader2
{
    /// <summary>
    /// A Graph object as the project's own model of it: the object is written as Graph's JSON and
    /// read back into the model, whose properties carry the same JSON names (replies, mentions,
    /// membershipType ...).
    /// </summary>
    private static T FromGraph<T>(IParsable graphObject) where T : class
    {
        if (graphObject == null) return null;
        var json = KiotaJsonSerializer.SerializeAsStringAsync(graphObject).GetAwaiter().GetResult();
        return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>A team or channel member with the user it stands for and its roles ("owner" for owners).</summary>
    private static ChannelMember ToChannelMember(ConversationMember member)
    {
        var result = new ChannelMember
        {
            Id = member.Id,
            DisplayName = member.DisplayName,
            Roles = member.Roles?.ToList() ?? new System.Collections.Generic.List<string>(),
            OdataType = member.OdataType
        };
        switch (member)
        {
            case AadUserConversationMember aadUser:
                result.UserId = aadUser.UserId;
                result.Email = aadUser.Email;
                break;
            case MicrosoftAccountUserConversationMember accountUser:
                result.UserId = accountUser.UserId;
                break;
        }

        return result;
    }
}

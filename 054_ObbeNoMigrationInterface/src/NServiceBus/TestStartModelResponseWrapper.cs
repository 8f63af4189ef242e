using NServiceBus;
using ObbeNo.MigrationInterface.Models;

namespace ObbeNo.MigrationInterface.NServiceBus
{
    public class TestStartModelResponseWrapper : ResponseContainer<TestStartModel>, IMessage
    {
    }
}

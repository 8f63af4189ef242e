/*
 * Extends the base connection-test request with the side to test and an EmailSendTestConnnection
 * flag, both kept in backing fields.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using PoweredBy.Common.Requests;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    public class TestConnectionRequest : BaseTestConnectionRequest
    {
        /// <summary>
        /// Defaults to Source, the zero member, when a caller never sets it.
        /// </summary>
        private TestConnnectionType testType;
        private bool emailSendTestConnnection;

        public TestConnectionRequest() { }

        public TestConnnectionType TestType
        {
            get => testType;
            set => testType = value;
        }

        public bool EmailSendTestConnnection
        {
            get => emailSendTestConnnection;
            set => emailSendTestConnnection = value;
        }
    }
}

/*
 * Passes each of three bus messages to the test-connection service. Start and progress requests
 * wait for the service's task to finish and reply with its result, while a stop request is
 * forwarded with no reply.
 */
using MelveVia.Grpc.Common.Interfaces;
using System;
using NServiceBus;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus;

namespace PoweredBy.TestConnectionService.NServiceBus
{
    public class TestConnectionHandler : IHandleMessages<TestConnectionRequestWrapper>,
        IHandleMessages<TestConnectionProgressRequestWrapper>,
        IHandleMessages<StopTestConnectionRequestWrapper>
    {
        private readonly ITestConnectionService _service;
        private readonly IBus _bus;

        /// <summary>
        /// Both dependencies are required, and a null one fails construction with an
        /// ArgumentNullException naming the parameter.
        /// </summary>
        public TestConnectionHandler(ITestConnectionService service, IBus bus)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            if (bus == null)
                throw new ArgumentNullException("bus");

            _service = service;
            _bus = bus;
        }

        public void Handle(TestConnectionRequestWrapper message)
        {
            // GetAwaiter().GetResult() blocks the handler thread until the task completes and
            // rethrows the task's own exception rather than an AggregateException, so a failure
            // leaves Handle before any reply is sent.
            _bus.Reply(new TestStartModelResponseWrapper
            {
                Data = _service.StartTest(message.Request).GetAwaiter().GetResult()
            });
        }

        public void Handle(TestConnectionProgressRequestWrapper message)
        {
            _bus.Reply(new ConnectionTestResultModelResponseWrapper
            {
                Data = _service.GetProgress(message.Request).GetAwaiter().GetResult()
            });
        }
        
        public void Handle(StopTestConnectionRequestWrapper message)
        {
            _service.Stop(message.Request);
        }
    }
}

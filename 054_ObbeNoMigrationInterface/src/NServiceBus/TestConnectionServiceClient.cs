/*
 * Implements the connection-test service over NServiceBus, wrapping each request in its own
 * message type so it can travel on the bus. StartTest and GetProgress use the request-reply
 * SendAsync helper, naming the reply wrapper to expect and allowing 60000 milliseconds. Stop is a
 * one-way Send with no reply and no explicit destination, so routing for it comes from the bus
 * configuration.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.TestConnection;
using NServiceBus;
using PoweredBy.Common.Requests;
using PoweredBy.MigrationInterface.Models;
using System;
using System.Threading.Tasks;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class TestConnectionServiceClient : ITestConnectionService
    {
        private readonly IBus _bus;

        public TestConnectionServiceClient(IBus bus)
        {
            if (bus == null)
            {
                throw new ArgumentNullException(nameof(bus));
            }

            this._bus = bus;
        }

        public Task<TestStartModel> StartTest(TestConnectionRequest request)
        {
            // The type arguments are, in order, the result handed back to the caller, the outgoing
            // wrapper and the reply wrapper expected back. The returned task is passed through
            // without being awaited.
            return this._bus.SendAsync<TestStartModel, TestConnectionRequestWrapper, TestStartModelResponseWrapper>(
                           new TestConnectionRequestWrapper
                           {
                               Request = request
                           },
                           60000);
        }

        public Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request)
        {
            return this._bus.SendAsync<ConnectionTestResultModel, TestConnectionProgressRequestWrapper, ConnectionTestResultModelResponseWrapper>(
                           new TestConnectionProgressRequestWrapper
                           {
                               Request = request
                           },
                           60000);
        }

        public void Stop(TestConnectionProgressRequest request)
        {
            _bus.Send(new StopTestConnectionRequestWrapper
                          {
                              Request = request
                          });
        }
    }
}

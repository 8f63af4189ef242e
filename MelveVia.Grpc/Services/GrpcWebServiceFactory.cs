using System;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Server;
using MelveVia.Grpc.Services.Interfaces;

namespace MelveVia.Grpc.Services
{
    /// <summary>
    /// Builds the web portal's gRPC server (port WebServicePort), which receives what the services'
    /// IWebServiceClient publishes and hands it to the portal's IWebEventsToBrowser.
    /// </summary>
    public class GrpcWebServiceFactory : IGrpcWebServiceFactory
    {
        private readonly Lazy<IWebEventsToBrowser> _browser;
        private readonly GrpcServicePortsConfig _ports;

        public GrpcWebServiceFactory(Lazy<IWebEventsToBrowser> browser, GrpcServicePortsConfig ports = null)
        {
            _browser = browser ?? throw new ArgumentNullException(nameof(browser));
            _ports = ports ?? GrpcServicePortsConfig.Load();
        }

        public IGrpcWebService BuildGrpcWebService()
        {
            var host = new GrpcServiceHost(_ports.WebServicePort)
                .Bind<IWebServiceClient>(new WebServiceEventsReceiver(_browser.Value));
            return new GrpcHostedService(host);
        }
    }
}

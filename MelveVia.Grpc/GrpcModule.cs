using Autofac;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Services;
using MelveVia.Grpc.Services.Interfaces;

namespace MelveVia.Grpc
{
    /// <summary>
    /// Registers the gRPC channel in a container: the clients factory, the services factories and
    /// the ports section of the program's configuration file. A program's autofac.json names it as
    /// "MelveVia.Grpc.GrpcModule, mireza.Engine".
    /// </summary>
    public class GrpcModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => GrpcServicePortsConfig.Load()).AsSelf().SingleInstance();
            builder.RegisterType<GrpcClientsFactory>().As<IGrpcClientsFactory>().SingleInstance();
            builder.Register(c => c.Resolve<IGrpcClientsFactory>().BuildMigrationServiceClient()).As<PoweredBy.MigrationInterface.IMigrationService>();
            builder.RegisterType<GrpcServicesFactory>().As<IGrpcServicesFactory>().SingleInstance();
            builder.RegisterType<GrpcWebServiceFactory>().As<IGrpcWebServiceFactory>().SingleInstance();
        }
    }
}

/*
 * Bundles the services a configuration controller needs behind IConfigControllerDependencies. The
 * constructor checks each argument, builds the primary migration service client from the gRPC
 * factory and stores the other services as given. The properties have private setters, so the
 * bundle cannot be changed after construction.
 */
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Utils;
using System;
using MelveVia.Grpc.Clients.Interfaces;
using mireza.Common;

namespace PoweredBy.Web.Common
{
	public class ConfigControllerDependencies : IConfigControllerDependencies
	{
		private IPrimaryMigrationServiceClient _migrationService;
		private IServiceCaller _serviceCaller;
		private IUserManager _userManager;
		private ICacheProvider _cacheProvider;
		private ICommonWebDependencies _dependencies;

		public ConfigControllerDependencies(IGrpcClientsFactory grpcClientsFactory,
			IServiceCaller serviceCaller,
			IUserManager userManager,
			ICacheProvider cacheProvider,
			ICommonWebDependencies dependencies)
		{
			// Arguments are checked in this order, and the first null one is named in the
			// ArgumentNullException. Nothing is assigned until all checks pass.
			if (serviceCaller == null)
			{
				throw new ArgumentNullException("serviceCaller");
			}

			if (dependencies == null)
			{
				throw new ArgumentNullException("dependencies");
			}

			if (userManager == null)
			{
				throw new ArgumentNullException("userManager");
			}

			if (cacheProvider == null)
			{
				throw new ArgumentNullException("cacheProvider");
			}

			if (grpcClientsFactory == null)
			{
				throw new ArgumentNullException("grpcClientsFactory");
			}

			// The client is built once, here, so every use of MigrationService on this instance
			// shares it. The factory itself is not kept.
			this.MigrationService = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
			this.ServiceCaller = serviceCaller;
			this.CommonDependencies = dependencies;
			this.UserManager = userManager;
			this.CacheProvider = cacheProvider;
		}

		#region IConfigControllerDependencies Members

		/// <summary>
		/// Read-only to outside code; only the constructor sets it.
		/// </summary>
		public IPrimaryMigrationServiceClient MigrationService
		{
			get
			{
				return this._migrationService;
			}
			private set
			{
				this._migrationService = value;
			}
		}

		public IServiceCaller ServiceCaller
		{
			get
			{
				return this._serviceCaller;
			}
			private set
			{
				this._serviceCaller = value;
			}
		}

		public IUserManager UserManager
		{
			get
			{
				return this._userManager;
			}
			private set
			{
				this._userManager = value;
			}
		}

		public ICacheProvider CacheProvider
		{
			get
			{
				return this._cacheProvider;
			}
			private set
			{
				this._cacheProvider = value;
			}
		}

		public ICommonWebDependencies CommonDependencies
		{
			get
			{
				return this._dependencies;
			}
			private set
			{
				this._dependencies = value;
			}
		}
		#endregion
	}
}

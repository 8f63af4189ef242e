/*
 * Routes three NServiceBus message types to the drive readiness scan service, each inside the base
 * class's Handle wrapper. Start and Stop are handed off to the thread pool, so the handler returns
 * before the work finishes. A status request blocks until the status is built, then replies on the
 * bus.
 */
using System;
using System.Threading.Tasks;
using NServiceBus;
using NLog;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;

namespace PoweredBy.MasterService.NServiceBus
{
    public class DriveReadinessHandler : BaseNServiceBusHandle, IHandleMessages<DriveReadinessScanStatusRequest>, IHandleMessages<StartDriveReadinessScan>, IHandleMessages<StopDriveReadinessScan>
    {
        private readonly IDriveReadinessScanService _driveReadinessScanService;
        private readonly IBus _bus;
        private static readonly Logger logger = LogManager.GetLogger("DriveReadinessHandler");

        public DriveReadinessHandler(IDriveReadinessScanService driveReadinessService, IBus bus)
        {
            this._driveReadinessScanService = driveReadinessService ?? throw new ArgumentNullException(nameof(driveReadinessService));
            this._bus = bus ?? throw new ArgumentNullException(nameof(bus));
        }

        public void Handle(StartDriveReadinessScan message)
        {
            base.Handle(logger, () =>
            {
                // Any exception thrown by Start happens inside the unobserved task, so the base
                // Handle wrapper does not see it.
                Task.Run(() => _driveReadinessScanService.Start(message));
            }, "", $"{nameof(StartDriveReadinessScan)}");
        }

        public void Handle(StopDriveReadinessScan message)
        {
            base.Handle(logger, () =>
            {
                // Stop runs on the thread pool as well, so the message is acknowledged before
                // cancellation or removal has taken place.
                Task.Run(() => _driveReadinessScanService.Stop(message));
            }, "", $"{nameof(StopDriveReadinessScan)}");
        }

        public void Handle(DriveReadinessScanStatusRequest message)
        {
            base.Handle(logger, () =>
            {
                // Blocks on Result until the status is built. GetStatus exceptions are caught
                // inside the task and turned into null, so the handler itself does not fail.
                var response = Task.Run(() =>
                {
                    try
                    {
                        return _driveReadinessScanService.GetStatus(message);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "");
                        return null;
                    }
                }).Result;
                // A reply is always sent; when GetStatus failed, its Data is null.
                _bus.Reply(new DriveReadinessScanStatusResponse()
                {
                    Data = response
                });

            }, "", $"{nameof(DriveReadinessScanStatusRequest)}");
        }
    }
}

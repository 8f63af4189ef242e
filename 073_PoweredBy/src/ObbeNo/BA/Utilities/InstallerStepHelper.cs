/*
 * Helps installer steps decide whether to warn about a PostgreSQL upgrade and whether to show the
 * system-requirements view. The requirements path picks the primary or secondary requirements,
 * reads the machine's system info, stores it on the main view model, logs it through the bundle
 * engine and reports whether the requirements are met.
 */
using PoweredBy.BA.Helpers;
using PoweredBy.BA.ViewModels;
using System;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Utilities
{
    internal static class InstallerStepHelper
    {
        public static PostgreUpgradeRecommendation GetPostgreUpgradeRecommendation(bool installPrimary, string connectionString)
        {
            // Without the primary component there is no recommendation, and callers get null.
            if (!installPrimary)
            {
                return null;
            }

            return SqlHelper.GetPostgreUpgradeRecommendation(connectionString);
        }

        public static bool ShowSystemRequirementsView(bool installPrimary, MainWindowViewModelBase mainWindowViewModel)
        {
            // The view is shown only when the check fails; a check that throws counts as passed,
            // so the view stays hidden.
            return !CheckSystemRequirements(installPrimary
               ? mainWindowViewModel.RequiredInfoMaster
               : mainWindowViewModel.RequiredInfoSlave, ref mainWindowViewModel);
        }

        public static bool CheckSystemRequirements(SystemInfo requiredInfo, ref MainWindowViewModelBase mainWindowViewModel)
        {
            try
            {
                SystemInfoModel systemInfo = RequirementsHelper.GetSystemInfo();

                bool ok = RequirementsHelper.CheckSystemRequirements(systemInfo, requiredInfo);

                // Stored before logging so the view model holds the detected values even when the
                // requirements are not met.
                mainWindowViewModel.SystemInfo = systemInfo;

                LogSystemInfo(mainWindowViewModel, systemInfo);

                return ok;
            }
            catch (Exception)
            {
                // Ignore, happens sometimes, no need why.
                return true;
            }
        }

        private static void LogSystemInfo(MainWindowViewModelBase mainWindowViewModel, SystemInfoModel systemInfo)
        {
            IEngine engine = mainWindowViewModel?.Bootstrapper?.Engine;
            // With no engine there is nowhere to log, so the detected values are simply not
            // written.
            if (engine is null)
                return;

            SqlHelper.LogMessage(engine, $"SystemInfo detected: CPU={systemInfo.CPU.Value} GHz, LogicalProcessors={systemInfo.NumberOfCores.Value}, Memory={systemInfo.Memory.Value} GB, FreeSpace={systemInfo.FreeSpace.Value} GB", LogLevel.Standard);
        }
    }
}

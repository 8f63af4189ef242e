/*
 * Classifies the installed state of this product from WiX bootstrapper detection events and uses
 * it to check and plan launch actions. Detection must finish before planning:
 * OnExistingBundleDetected compares each related bundle's version with the app version, and
 * OnDetectPackageComplete uses the MigrationService package's presence only while the state is
 * still Unknown. PlanAction validates the requested action against that state, skipping validation
 * for uninstall, then stores it on the model and asks the engine to plan. During planning every
 * related bundle is requested absent and its code is kept as PreviousBundleId.
 */
using System;
using WixToolset.BootstrapperApplicationApi;
using mireza.Common;

namespace PoweredBy.BA.Utilities
{
    public class VersionManager
    {
        private readonly Model _model;
        /// <summary>
        /// Starts as Unknown. In that state validation rejects every action except an uninstall,
        /// which bypasses validation.
        /// </summary>
        private InstallState _detectedState;
        private const string MIGRATION_SERVICE_PACKAGE_ID = "MigrationService";
        private Version? _installedVersion;

        public VersionManager(Model model)
        {
            _model = model;
            _detectedState = InstallState.Unknown;
            model.Bootstrapper.DetectRelatedBundle += OnExistingBundleDetected;
            model.Bootstrapper.PlanRelatedBundle += OnPlanRelatedBundle;
            model.Bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
        }

        private enum InstallState
        {
            Unknown,
            CurrentInstalled, //current version is installed
            NewerInstalled, //newer version is installed
            OlderInstalled, //older version is installed
            Absent
        }

        public string? PreviousBundleId { get; private set; }

        /// <summary>
        /// With no argument the command-line action is used. The returned action is the one
        /// actually planned.
        /// </summary>
        public LaunchAction PlanAction(LaunchAction? action = null)
        {
            var targetAction = action ?? _model.Command.Action;

            if (targetAction != LaunchAction.Uninstall)
            {
                ValidatePlanedAction(targetAction);
            }

            PlanActionInternal(targetAction);
            return targetAction;
        }

        /// <summary>
        /// Unknown also counts as maintenance mode, since only Absent is excluded.
        /// </summary>
        public bool IsMaintenanceMode => _detectedState != InstallState.Absent;
        public bool CanDowngrade => _detectedState == InstallState.NewerInstalled;
        public bool CanUpgrade => _detectedState == InstallState.OlderInstalled;
        public bool CanUninstall => _detectedState == InstallState.CurrentInstalled;
        public bool CanModify => _detectedState == InstallState.CurrentInstalled;

        /// <summary>
        /// Indicates whether upgrade action should be disabled due to minimum version requirement.
        /// </summary>
        public bool IsUpgradeBlocked =>
            _detectedState == InstallState.OlderInstalled &&
            _installedVersion != null &&
            _installedVersion < VersionHelper.MinVersionSupportedUpgrade;

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (IsMigrationServicePackage(e.PackageId) && _detectedState == InstallState.Unknown)
            {
                switch (e.State)
                {
                    case PackageState.Absent:
                        _detectedState = InstallState.Absent;
                        break;
                    case PackageState.Present:
                        _detectedState = InstallState.CurrentInstalled;
                        break;
                }
            }
        }

        private void PlanActionInternal(LaunchAction action)
        {
            _model.PlannedAction = action;
            _model.Bootstrapper.Engine.Plan(action, BundleScope.Default);
        }

        private void ValidatePlanedAction(LaunchAction action)
        {
            // Checked before the state switch. For example, an installed version below
            // VersionHelper.MinVersionSupportedUpgrade turns an Install into an exception even
            // though OlderInstalled would otherwise allow it.
            if (action == LaunchAction.Install && IsUpgradeBlocked)
            {
                throw new InvalidOperationException(
                    $"Upgrade blocked: installed version {_installedVersion} is below the minimum supported version {VersionHelper.MinVersionSupportedUpgrade}. " +
                    $"Please upgrade to version {VersionHelper.MinVersionSupportedUpgrade} first.");
            }

            var isValid = false;
            // CurrentInstalled accepts Uninstall, Repair or Install, and every other known state
            // accepts only Install. Unknown matches no case, so it is always invalid.
            switch (_detectedState)
            {
                case InstallState.CurrentInstalled:
                    isValid = action is LaunchAction.Uninstall or LaunchAction.Repair or LaunchAction.Install;
                    break;
                case InstallState.NewerInstalled:
                case InstallState.OlderInstalled:
                case InstallState.Absent:
                    isValid = action == LaunchAction.Install;
                    break;
            }

            if (!isValid)
            {
                throw new InvalidOperationException($"Can not {action} in state {_detectedState}.");
            }
        }

        private void OnExistingBundleDetected(object sender, DetectRelatedBundleEventArgs e)
        {
            // Once the current version is recorded, later related bundles change neither the state
            // nor _installedVersion. Example with app version 2.1.0: a bundle reporting 2.0.0
            // gives OlderInstalled, 3.0.0 gives NewerInstalled, and 2.1.0 gives CurrentInstalled.
            if (_detectedState != InstallState.CurrentInstalled)
            {
                _installedVersion = new Version(e.Version);
                var currentVersion = VersionHelper.GetAppVersion();
                if (_installedVersion > currentVersion)
                {
                    _detectedState = InstallState.NewerInstalled;
                }
                else if (_installedVersion < currentVersion)
                {
                    _detectedState = InstallState.OlderInstalled;
                }
                else if (_installedVersion == currentVersion)
                {
                    _detectedState = InstallState.CurrentInstalled;
                }
            }
        }

        private void OnPlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            PreviousBundleId = e.BundleCode;

            // Requesting Absent removes each related bundle as part of the plan, whatever action
            // was planned.
            e.State = RequestState.Absent;
        }

        private static bool IsMigrationServicePackage(string packageId)
        {
            // The comparison ignores case, so "migrationservice" also matches.
            return string.Compare(MIGRATION_SERVICE_PACKAGE_ID, packageId, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}

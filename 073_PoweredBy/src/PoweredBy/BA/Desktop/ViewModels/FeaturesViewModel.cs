/*
 * Feature-selection view model for the desktop installer. The constructor puts the bundle's
 * display name into the title from a format resource. The basic-mode override selects both the
 * master and slave installs and copies Model.NoSql into UseExistingSql.
 */
using System.ComponentModel;
using System.Windows;
using PoweredBy.BA.Desktop.Models;
using PoweredBy.BA.Desktop.Controls;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Models;
using PoweredBy.BA.Shared.Views;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Desktop.ViewModels
{
    public class FeaturesViewModel : FeaturesViewModelBase<MainWindowViewModel>
    {
        public FeaturesViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            Title = string.Format(Properties.Resources.strInstallLicenseTerms, Model.BundleInfo.BundleAttributes.DisplayName);
        }

        protected override void SetBasicMode()
        {
            InstallSlave = true;
            InstallMaster = true;
            UseExistingSql = Model.NoSql;
        }
    }
}

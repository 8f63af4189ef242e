/*
 * Desktop main window view model that passes the model to its base and supplies the features page,
 * building a new FeaturesView with a fresh FeaturesViewModel bound to this window on each call.
 */
using System.Windows;
using PoweredBy.BA.Desktop.Models;
using PoweredBy.BA.Desktop.Views;
using PoweredBy.BA.Helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PoweredBy.BA.Shared.Views;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Utilities;
using PoweredBy.Common.Logging;

namespace PoweredBy.BA.Desktop.ViewModels
{
    public class MainWindowViewModel : MainWindowViewModelBase
    {
        public MainWindowViewModel(Model model) : base(model) { }

        public override FrameworkElement GetFeaturesView()
        {
            return new FeaturesView(new FeaturesViewModel(this));
        }
    }
}

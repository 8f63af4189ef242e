/*
 * Main window view model for the web app: builds the features view lazily on first request and
 * reports hosts-file failures from the bootstrapper's HostFileHelper in a warning box.
 */
using PoweredBy.BA.WebApp.Views;
using System;
using System.Windows;
using static PoweredBy.BA.Helpers.HostFileHelper;

namespace PoweredBy.BA.WebApp.ViewModels
{
    public class MainWindowViewModel : MainWindowViewModelBase
    {
        private readonly Lazy<FeaturesView> _featuresView;
        public MainWindowViewModel(Model model)
            : base(model)
        {
            _featuresView = new Lazy<FeaturesView>(() => new FeaturesView(new FeaturesViewModel(this)));

            Bootstrapper.HostFileHelper.Error += ShowHostFileError;
        }

        public override FrameworkElement GetFeaturesView()
        {
            return _featuresView.Value;
        }

        private void ShowHostFileError(object sender, HostErrorEventArgs e)
        {
            string userMessage = $"Unable to add hosts entry. Please add '{e.HostEntry}' to your '{e.HostFile}' file.";

            // BeginInvoke queues the box on the bootstrapper dispatcher, so the handler returns at
            // once and the box is owned by the main window.
            Bootstrapper.Dispatcher.BeginInvoke(() => MessageBox.Show(Bootstrapper.MainWindow, userMessage, ProductName, MessageBoxButton.OK, MessageBoxImage.Warning));
        }
    }
}

/*
 * Binds the upgrade page to its view model and passes clicked hyperlinks to the system's default
 * handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for UpgradePostgreView.xaml
    /// </summary>
    public partial class UpgradePostgreView : UserControl
    {
        public UpgradePostgreView(UpgradePostgreViewModel model)
        {
            this.DataContext = model;
            this.InitializeComponent();
        }

        private void Hyperlink_OnClick(object sender, RequestNavigateEventArgs e)
        {
            // Any failure to launch the link is swallowed, and the event is still marked handled
            // so the page does not try to navigate itself.
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.ToString())
                {
                    UseShellExecute = true
                });
            }
            catch
            {
            }
            
            e.Handled = true;
        }
    }
}

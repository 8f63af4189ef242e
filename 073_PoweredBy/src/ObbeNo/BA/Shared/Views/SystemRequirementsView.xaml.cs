/*
 * Binds the system requirements page to its view model and opens clicked hyperlinks outside the
 * page.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for SystemRequirementsView.xaml
    /// </summary>
    public partial class SystemRequirementsView : UserControl
    {
        public SystemRequirementsView(SystemRequirementsViewModel systemRequirementsViewModel)
        {
            this.DataContext = systemRequirementsViewModel;
            this.InitializeComponent();
        }

        private void Hyperlink_OnClick(object sender, RequestNavigateEventArgs e)
        {
            // Shell execution passes the link to the system's default handler; marking the event
            // handled keeps the page itself from navigating.
            Process.Start(new ProcessStartInfo(e.Uri.ToString())
            {
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}

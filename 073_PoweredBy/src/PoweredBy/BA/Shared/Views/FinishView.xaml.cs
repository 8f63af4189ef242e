/*
 * Code-behind that shows a finish page bound to the supplied FinishViewModel and opens clicked
 * hyperlinks with the system's default handler.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for FinishView.xaml
    /// </summary>
    public partial class FinishView
    {
        public FinishView(FinishViewModel finishViewModel)
        {
            DataContext = finishViewModel;
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the OS pick the handler for the URI; without it Process.Start
            // would try to run the URI as an executable.
            var processStartInfo = new ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            };

            Process.Start(processStartInfo);
            e.Handled = true;
        }
    }
}

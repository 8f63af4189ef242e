using System.Windows;
using System.Windows.Controls;
using ObbeNo.BA.Shared.ViewModels;

namespace ObbeNo.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for MaintenanceView.xaml
    /// </summary>
    public partial class MaintenanceView : UserControl
    {
        public MaintenanceView(MaintenanceViewModel maintenanceViewModel)
        {
            // DataContext is set before the XAML is loaded so bindings resolve on first pass.
            this.DataContext = maintenanceViewModel;
            this.InitializeComponent();
        }
    }
}

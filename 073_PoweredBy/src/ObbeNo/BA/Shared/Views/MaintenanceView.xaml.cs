/*
 * Binds the maintenance page to the given view model before its markup loads, so bindings resolve
 * against it.
 */
using System.Windows;
using System.Windows.Controls;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for MaintenanceView.xaml
    /// </summary>
    public partial class MaintenanceView : UserControl
    {
        public MaintenanceView(MaintenanceViewModel maintenanceViewModel)
        {
            this.DataContext = maintenanceViewModel;
            this.InitializeComponent();
        }
    }
}

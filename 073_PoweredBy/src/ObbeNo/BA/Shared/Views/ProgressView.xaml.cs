/*
 * Binds the progress page to the given view model before its markup loads, so bindings resolve
 * against it.
 */
using System.Windows;
using System.Windows.Controls;
using PoweredBy.BA.Shared.ViewModels;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView(ProgressViewModel progressViewModel)
        {
            this.DataContext = progressViewModel;
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for the SQL Server migration page: it keeps the given view model, sets it as the
 * data context before loading the XAML, and exposes it through Model.
 */
using PoweredBy.BA.Shared.ViewModels;
using System.Windows.Controls;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for SqlServerMigrateView.xaml
    /// </summary>
    public partial class SqlServerMigrateView : UserControl
    {
        private readonly SqlServerMigrateViewModel _viewModel;

        public SqlServerMigrateView(SqlServerMigrateViewModel model)
        {
            _viewModel = model;
            DataContext = _viewModel;
            this.InitializeComponent();
        }

        public SqlServerMigrateViewModel Model => _viewModel;
    }
}

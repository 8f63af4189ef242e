using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Utilities;

namespace PoweredBy.BA.Shared.Views;

/// <summary>
/// Interaction logic for PostgresUpdateView.xaml
/// </summary>
public partial class PostgresUpdateView : UserControl
{
    // Explicitly set as type to allow for code completion in XAML file
    private readonly PostgresUpdateViewModel _viewModel;

    public PostgresUpdateView(PostgresUpdateViewModel model)
    {
        _viewModel = model;
        // Same instance backs both the typed Model property and the bindings.
        this.DataContext = _viewModel;
        this.InitializeComponent();
    }

    public PostgresUpdateViewModel Model
    {
        get { return _viewModel; }
    }

    /// <summary>
    /// Input is blocked whenever PostgrePortCheckerUtil.Check returns true for the typed text.
    /// </summary>
    void ConnectionPortValue(object sender, TextCompositionEventArgs e)
    {
        e.Handled = PostgrePortCheckerUtil.Check(e.Text);
    }
}

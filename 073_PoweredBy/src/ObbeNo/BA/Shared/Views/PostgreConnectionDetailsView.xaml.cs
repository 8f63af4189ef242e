using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Utilities;

namespace PoweredBy.BA.Shared.Views;

/// <summary>
/// Interaction logic for PostgreConnectionDetailsView.xaml
/// </summary>
public partial class PostgreConnectionDetailsView : UserControl
{
    // Explicitly set as type PostgreConnectionDetailsViewModel to allow for code completion in XAML file
    private readonly PostgreConnectionDetailsViewModel _viewModel;

    public PostgreConnectionDetailsView(PostgreConnectionDetailsViewModel model)
    {
        _viewModel = model;
        // The view model is kept in a typed field and also used as DataContext, so code-behind and
        // bindings share one instance.
        this.DataContext = _viewModel;
        this.InitializeComponent();
    }

    public PostgreConnectionDetailsViewModel Model
    {
        get { return _viewModel; }
    }

    /// <summary>
    /// Setting Handled to true drops the typed text, so the checker's true result rejects the input
    /// before it reaches the port box.
    /// </summary>
    void ConnectionPortValue(object sender, TextCompositionEventArgs e)
    {
        e.Handled = PostgrePortCheckerUtil.Check(e.Text);
    }
}

/*
 * Binds the features view model, accepts only digits in the numeric input fields and opens clicked
 * hyperlinks through the shell.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using PoweredBy.BA.WebApp.ViewModels;

namespace PoweredBy.BA.WebApp.Views;

/// <summary>
///     Interaction logic for FeaturesView.xaml
/// </summary>
public partial class FeaturesView : UserControl
{
	public FeaturesView(FeaturesViewModel featuresViewModel)
	{
		DataContext = featuresViewModel;
		InitializeComponent();
	}

	private void NumericOnly(object sender, TextCompositionEventArgs e)
	{
		// Handled is true when the typed text contains any character outside 0-9, which blocks
		// that input; "12" passes and "1a" is rejected.
		e.Handled = IsTextNumeric(e.Text);
	}

	private static bool IsTextNumeric(string str)
	{
		var regex = new Regex("[^0-9]");
		return regex.IsMatch(str);
	}

	private void Hyperlink_OnClick(object sender, RequestNavigateEventArgs e)
	{
		var processStartInfo = new ProcessStartInfo(e.Uri.ToString());
		processStartInfo.UseShellExecute = true;
		Process.Start(processStartInfo);
		// Marks the navigation handled, so the control does not try to navigate to the link
		// itself.
		e.Handled = true;
	}
}

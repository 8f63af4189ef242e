using System.ComponentModel;
using System.Windows;

namespace PoweredBy.BA
{
	/// <summary>
	/// Stand-in for the installer's main window, whose real class (MainWindow.xaml and its
	/// code-behind) is not built here: WPF's XAML is not compiled under Mono (README, Left out).
	/// It is the smallest window that CustomBootstrapperApplication can start: it shows the view
	/// model's current view and ends the UI loop when closed, as the code-behind does.
	/// </summary>
	public class MainWindow : Window
	{
		public MainWindow(MainWindowViewModelBase viewModel)
		{
			DataContext = viewModel;
			Content = viewModel.CurrentView;
			viewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(MainWindowViewModelBase.CurrentView))
				{
					Content = viewModel.CurrentView;
				}
			};
			Closing += (sender, e) => viewModel.Model.Bootstrapper.Dispatcher.InvokeShutdown();
		}
	}
}

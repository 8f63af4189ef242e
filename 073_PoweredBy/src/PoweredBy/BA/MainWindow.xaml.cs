/*
 * Shows the bootstrapper UI bound to the given view model. Closing the window shuts down the
 * bootstrapper's dispatcher, and a left mouse press anywhere drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace PoweredBy.BA
{
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{

		public MainWindow(MainWindowViewModelBase viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();

			Closing += (e, o) => viewModel.Model.Bootstrapper.Dispatcher.InvokeShutdown();

			MouseDown += MainWindow_MouseDown;
			
			
		}
		
		private void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}
		
	}
}

/*
 * Base for step view models. It keeps the main window view model passed in and exposes its Model,
 * bootstrapper and engine, so every step reads and writes the same shared Model.
 */
using System.Windows.Input;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA
{
	public class ViewModelBase<TMainWindowViewModel>
		: ValidatableViewModelBase
		where TMainWindowViewModel : MainWindowViewModelBase
	{
		private readonly TMainWindowViewModel _mainViewModel;

		public ViewModelBase(TMainWindowViewModel mainViewModel)
		{
			_mainViewModel = mainViewModel;
		}
		
		public Model Model
		{
			get { return _mainViewModel.Model; }
		}

		public CustomBootstrapperApplication Bootstrapper
		{
			get { return _mainViewModel.Model.Bootstrapper; }
		}

		public IEngine Engine
		{
			get { return _mainViewModel.Model.Bootstrapper.Engine; }
		}

		public TMainWindowViewModel MainWindowViewModel
		{
			get { return _mainViewModel; }
		}

		public ICommand CancelCommand
		{
			// The same cached command as the main window's close command, so cancelling shows the
			// same Yes/No confirmation.
			get { return MainWindowViewModel.CloseCommand; }
		}
	}
}

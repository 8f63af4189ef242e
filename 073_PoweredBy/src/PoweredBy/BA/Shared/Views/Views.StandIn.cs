using System.Windows.Controls;
using PoweredBy.BA.Shared.ViewModels;

// Stand-ins for the installer's views, whose real classes (the *.xaml files and their code-behind)
// are not built here: WPF's XAML is not compiled under Mono (README, Left out). Each is the smallest
// class that the view models' Get...View methods can create: it holds its view model as DataContext,
// which is all that the code-behind does besides InitializeComponent and its links.
namespace PoweredBy.BA.Shared.Views
{
	public class HelpView : UserControl
	{
	}

	public class InstallView : UserControl
	{
		public InstallView(InstallViewModel viewModel) { DataContext = viewModel; }
	}

	public class MaintenanceView : UserControl
	{
		public MaintenanceView(MaintenanceViewModel viewModel) { DataContext = viewModel; }
	}

	public class SystemRequirementsView : UserControl
	{
		public SystemRequirementsView(SystemRequirementsViewModel viewModel) { DataContext = viewModel; }
	}

	public class UpgradePostgreView : UserControl
	{
		public UpgradePostgreView(UpgradePostgreViewModel viewModel) { DataContext = viewModel; }
	}

	public class PostgresUpdateView : UserControl
	{
		public PostgresUpdateView(PostgresUpdateViewModel viewModel) { DataContext = viewModel; }
	}

	public class PostgreConnectionDetailsView : UserControl
	{
		public PostgreConnectionDetailsView(PostgreConnectionDetailsViewModel viewModel) { DataContext = viewModel; }
	}

	public class ProgressView : UserControl
	{
		public ProgressView(ProgressViewModel viewModel) { DataContext = viewModel; }
	}

	public class FinishView : UserControl
	{
		public FinishView(FinishViewModel viewModel) { DataContext = viewModel; }
	}
}

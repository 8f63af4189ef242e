using System.Windows.Controls;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.WebApp.ViewModels;

namespace PoweredBy.BA.WebApp.Views;

/// <summary>
/// Stand-in for the features view, whose real class (FeaturesView.xaml and its code-behind) is not
/// built here: WPF's XAML is not compiled under Mono (README, Left out). Besides holding its view
/// model, it hosts the database panel's view model and joins the two as the embedded DatabaseView's
/// bindings do: connection string and existing-server choice both ways, the panel's test command as
/// ValidateDatabaseCommand, and the test's outcome as IsConnectionStringValid and
/// ConnectionStringSummaryError.
/// </summary>
public class FeaturesView : UserControl
{
	public FeaturesView(FeaturesViewModel viewModel)
	{
		DataContext = viewModel;

		var database = new DatabaseViewModel
		{
			AllowPostgreSqlInstall = viewModel.AllowPostgreSqlInstall,
			UseExistingServer = viewModel.UseExistingSql,
		};
		database.ConnectionString = viewModel.SqlConnectionString;
		database.ConnectionStringChanged += (sender, e) => viewModel.SqlConnectionString = database.ConnectionString;
		database.UseExistingServerChanged += (sender, e) => viewModel.UseExistingSql = database.UseExistingServer;
		database.TestConnectionCompleted += (sender, e) =>
		{
			viewModel.IsConnectionStringValid = !database.HasErrors;
			viewModel.ConnectionStringSummaryError = database.SummaryError;
		};
		viewModel.PropertyChanged += (sender, e) =>
		{
			if (e.PropertyName == nameof(FeaturesViewModel.SqlConnectionString) && database.ConnectionString != viewModel.SqlConnectionString)
			{
				database.ConnectionString = viewModel.SqlConnectionString;
			}
			else if (e.PropertyName == nameof(FeaturesViewModel.UseExistingSql) && database.UseExistingServer != viewModel.UseExistingSql)
			{
				database.UseExistingServer = viewModel.UseExistingSql;
			}
		};
		viewModel.ValidateDatabaseCommand = database.TestConnectionCommand;
	}
}

/*
 * Exposes a private DatabaseViewModel to a hosting view through dependency properties for the
 * connection string, the existing-server choice and PostgreSQL-install permission. Values move
 * both ways: change callbacks on the dependency properties copy new values into the view model,
 * and the view model's change events copy its values back to the properties. When a connection
 * test completes, IsValid and SummaryError are refreshed from the view model's error state. Once
 * the view is loaded, the view model's test command is published as ValidateCommand and the
 * current connection string is pushed into the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Utilities;

namespace PoweredBy.BA.Shared.Views
{
    /// <summary>
    /// Interaction logic for DatabaseView.xaml
    /// </summary>
    public partial class DatabaseView
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a host binding receive the view model's edits without
        /// declaring Mode=TwoWay. The same holds for the next two properties.
        /// </summary>
        public static readonly DependencyProperty ConnectionStringProperty =
            DependencyProperty.Register(nameof(ConnectionString), typeof(string), typeof(DatabaseView),
                new FrameworkPropertyMetadata(ConnectionStringPropertyChanged) { BindsTwoWayByDefault = true});

        public static readonly DependencyProperty UseExistingServerProperty =
            DependencyProperty.Register(nameof(UseExistingServer), typeof(bool), typeof(DatabaseView),
                new FrameworkPropertyMetadata(UseExistingServerPropertyChanged) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty AllowPostgreSqlInstallProperty =
            DependencyProperty.Register(nameof(AllowPostgreSqlInstall), typeof(bool), typeof(DatabaseView),
                new FrameworkPropertyMetadata(AllowPostgreSqlInstallChanged)
                    { BindsTwoWayByDefault = true });

        /// <summary>
        /// IsValid and SummaryError have no change callback. They are outputs, written only after a
        /// connection test completes.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(DatabaseView));

        public static readonly DependencyProperty ValidateCommandProperty =
            DependencyProperty.Register(nameof(ValidateCommand), typeof(Helpers.AsyncRelayCommand),
                typeof(DatabaseView));

        public static readonly DependencyProperty SummaryErrorProperty =
            DependencyProperty.Register(nameof(SummaryError), typeof(string), typeof(DatabaseView));

        private readonly DatabaseViewModel _viewModel;

        /// <summary>
        /// Handlers and DataContext are set before InitializeComponent so bindings declared in XAML
        /// resolve against the view model from the start.
        /// </summary>
        public DatabaseView()
        {
            _viewModel = new DatabaseViewModel();
            _viewModel.ConnectionStringChanged += OnConnectionStringChanged;
            _viewModel.UseExistingServerChanged += OnUseExistingServerChanged;
            _viewModel.TestConnectionCompleted += OnTestConnectionCompleted;
            Loaded += SetInitialState;
            DataContext = _viewModel;
            InitializeComponent();
        }

        public string ConnectionString
        {
            get => (string)GetValue(ConnectionStringProperty);
            set => SetValue(ConnectionStringProperty, value);
        }

        public bool UseExistingServer
        {
            get => (bool)GetValue(UseExistingServerProperty);
            set => SetValue(UseExistingServerProperty, value);
        }

        public bool AllowPostgreSqlInstall
        {
            get => (bool)GetValue(AllowPostgreSqlInstallProperty);
            set => SetValue(AllowPostgreSqlInstallProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public Helpers.AsyncRelayCommand ValidateCommand
        {
            /* This ValidateCommand is the way the WPF view shares its inner ViewModel.TestConnectionCommand
              * (but as a different type) when it is contained in an WindowsFormHost component
              * that is inside a winforms usercontrol, so the inner ViewModel.TestConnectionCommand may be
              * checked against the CanExecute method from test button enable buttons on the form.
            */
            get => (Helpers.AsyncRelayCommand)GetValue(ValidateCommandProperty);
            set => SetValue(ValidateCommandProperty, value);
        }

        public string SummaryError
        {
            get => (string)GetValue(SummaryErrorProperty);
            set => SetValue(SummaryErrorProperty, value);
        }

        /// <summary>
        /// Setting Handled to true keeps the typed text out of the control, so input is rejected
        /// whenever PostgrePortCheckerUtil.Check returns true.
        /// </summary>
        private void ConnectionPortValue(object sender, TextCompositionEventArgs e)
        {
            e.Handled = PostgrePortCheckerUtil.Check(e.Text);
        }

        /// <summary>
        /// Writing the property back runs ConnectionStringPropertyChanged only if the value
        /// differs, because WPF skips the callback for an equal value; that ends the round trip
        /// with the view model.
        /// </summary>
        private void OnConnectionStringChanged(object? sender, EventArgs e)
        {
            ConnectionString = _viewModel.ConnectionString;
        }

        /// <summary>
        /// The cast holds because the property is registered only on DatabaseView.
        /// </summary>
        private static void ConnectionStringPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            (dp as DatabaseView)!._viewModel.ConnectionString = (string)e.NewValue;
        }

        private void OnUseExistingServerChanged(object? sender, EventArgs e)
        {
            UseExistingServer = _viewModel.UseExistingServer;
        }

        private static void UseExistingServerPropertyChanged(DependencyObject dp,
            DependencyPropertyChangedEventArgs e)
        {
            (dp as DatabaseView)!._viewModel.UseExistingServer = (bool)e.NewValue;
        }

        private static void AllowPostgreSqlInstallChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            (dp as DatabaseView)!._viewModel.AllowPostgreSqlInstall = (bool)e.NewValue;
        }

        private void OnTestConnectionCompleted(object? sender, EventArgs e)
        {
            IsValid = !_viewModel.HasErrors;
            SummaryError = _viewModel.SummaryError;
        }

        /// <summary>
        /// Runs on Loaded, after host bindings have applied. It exposes the test command through
        /// ValidateCommand and pushes the bound connection string in again, so the view model has
        /// it even if no change callback fired, such as when the bound value equals the default.
        /// </summary>
        private void SetInitialState(object sender, RoutedEventArgs e)
        {
            ValidateCommand = _viewModel.TestConnectionCommand;
            _viewModel.ConnectionString = ConnectionString;
        }
    }
}

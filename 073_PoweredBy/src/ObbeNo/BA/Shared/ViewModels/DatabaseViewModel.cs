/*
 * Holds PostgreSQL connection settings for a setup screen, backed by one
 * NpgsqlConnectionStringBuilder that every connection property reads and writes through. Setting
 * Host, Database, UserName, Password or Port edits that builder in place and raises both a
 * property-change notification and ConnectionStringChanged. Assigning ConnectionString replaces
 * the whole builder and only notifies the five field properties. Field validation applies only
 * while UseExistingServer is true. The test command validates first, then checks the server
 * connection, then the database, records failures as errors under the command's name, and finishes
 * by raising TestConnectionCompleted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PoweredBy.BA.Helpers;
using Npgsql;
using PoweredBy.Common.Extensions;

namespace PoweredBy.BA.Shared.ViewModels
{
    public class DatabaseViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Database connection string builder.
        /// </summary>
        private NpgsqlConnectionStringBuilder _builder;
        /// <summary>
        /// Set while a connection test runs; the command's can-execute delegate returns false while
        /// it is true, so a second test cannot start during the first.
        /// </summary>
        private bool _testInProgress;
        private AsyncRelayCommand _testConnectionCommand;
        private bool _useExistingServer;
        private bool _allowPostgreSqlInstall;
        private bool _showServerNameWarning;
        /// <summary>
        /// Written back to Port whenever UseExistingServer is set to false.
        /// </summary>
        public const int DEFAULT_PORT = 5432;
        
        public DatabaseViewModel()
        {
            // Starts from an empty builder, so every connection property returns the builder's
            // default until a field or a whole connection string is assigned.
            _builder = new NpgsqlConnectionStringBuilder();
            _testInProgress = false;
        }

        
        /// <summary>
        /// Represents an event handler triggered after {ConnectionString} has been changed.
        /// </summary>
        internal event EventHandler<EventArgs> ConnectionStringChanged;

        /// <summary>
        /// Represents an event handler triggered after {UseExistingServer} has been changed.
        /// </summary>
        internal event EventHandler<EventArgs> UseExistingServerChanged;

        /// <summary>
        /// Represents an event handler triggered after {TestConnectionCommand} has been completed.
        /// </summary>
        internal event EventHandler<EventArgs> TestConnectionCompleted;
        
        /// <summary>
        /// Gets or sets use existing server value.
        /// </summary>
        public bool UseExistingServer {
            get { return _useExistingServer; }
            set {
                _useExistingServer = value;
                // Notifies bindings before UseExistingServerChanged handlers run, so those
                // handlers already see the new value.
                OnPropertyChanged(this.GetPropertyName(_ => _.UseExistingServer));
                OnUseExistingServerChanged();
                
                // Turning the option off resets Port, which in turn raises Port's change
                // notification and ConnectionStringChanged; turning it on keeps whatever port is
                // set.
                if (_useExistingServer == false)
                {
                    Port = DatabaseViewModel.DEFAULT_PORT;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets allow PostgreSQL install value.
        /// </summary>
        public bool AllowPostgreSqlInstall {
            get { return _allowPostgreSqlInstall; }
            set {
                _allowPostgreSqlInstall = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.AllowPostgreSqlInstall));
            }
        }

        /// <summary>
        /// Gets or sets show server name warning value.
        /// </summary>
        public bool ShowServerNameWarning {
            get { return _showServerNameWarning; }
            set {
                _showServerNameWarning = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.ShowServerNameWarning));
            }
        }

        /// <summary>
        /// Gets or sets database connection string.
        /// </summary>
        public string ConnectionString {
            get { return _builder.ConnectionString; }
            set {
                // Replaces the builder rather than editing it, so any setting absent from the new
                // string is lost; the five field properties are notified so bound controls re-read
                // them, but ConnectionStringChanged is not raised here.
                _builder = new NpgsqlConnectionStringBuilder(value);
                OnPropertyChanged(this.GetPropertyName(_ => _.Host));
                OnPropertyChanged(this.GetPropertyName(_ => _.Port));
                OnPropertyChanged(this.GetPropertyName(_ => _.Database));
                OnPropertyChanged(this.GetPropertyName(_ => _.UserName));
                OnPropertyChanged(this.GetPropertyName(_ => _.Password));
            }
        }

        /// <summary>
        /// Gets or sets database server host.
        /// </summary>
        public string Host {
            get { return _builder.Host; }
            set {
                // Each field setter edits the shared builder in place, so ConnectionString
                // includes the new value at once, and then it raises ConnectionStringChanged so
                // listeners can react to the combined string.
                _builder.Host = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.Host));
                OnConnectionStringChanged();
            }
        }

        /// <summary>
        /// Gets or sets database name.
        /// </summary>
        public string Database {
            get { return _builder.Database; }
            set {
                _builder.Database = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.Database));
                OnConnectionStringChanged();
            }
        }

        /// <summary>
        /// Gets or sets database connection username.
        /// </summary>
        public string UserName {
            get { return _builder.Username; }
            set {
                _builder.Username = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.UserName));
                OnConnectionStringChanged();
            }
        }

        /// <summary>
        /// Gets or sets database connection password.
        /// </summary>
        public string Password {
            get { return _builder.Password; }
            set {
                _builder.Password = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.Password));
                OnConnectionStringChanged();
            }
        }

        /// <summary>
        /// Gets or sets database server port.
        /// </summary>
        public int Port {
            get { return _builder.Port; }
            set {
                _builder.Port = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.Port));
                OnConnectionStringChanged();
            }
        }

        /// <summary>
        /// Gets command for testing database connection.
        /// </summary>
        public AsyncRelayCommand TestConnectionCommand {
            get {
                if (_testConnectionCommand == null) {
                    // Created on first read and reused afterwards, so every caller shares one
                    // command instance and its completion signal.
                    _testConnectionCommand = new AsyncRelayCommand(async param =>
                    {
                        // Validation runs first; when it reports errors no connection is
                        // attempted, but completion is still signalled below.
                        Validate();
                        if (HasErrors == false)
                        {
                            // Disables the command through the can-execute delegate for the
                            // duration of both awaited checks.
                            _testInProgress = true;
                                        
                            bool connected = await SqlHelper.ValidateConnection(null, ConnectionString, true);
                            if (!connected)
                            {
                                AddError(nameof(TestConnectionCommand),"Unable to connect to server.");
                            }
                                        
                            // The database check runs only after the server accepted the
                            // connection, so an unreachable server yields only the connection
                            // error.
                            if (connected)
                            {
                                bool valid = await SqlHelper.ValidateDatabase(ConnectionString);
                                            
                                if (!valid)
                                {
                                    AddError(nameof(TestConnectionCommand),
                                        $"Database '{Database}' exists but it is not valid MelveVia Migrate database name. Please select other database name.");
                                }
                            }
                        
                            // Cleared only on this branch, because the flag is never set when
                            // validation failed.
                            _testInProgress = false;
                        }

                        
                        // Reached both after failed validation and after a finished test, so
                        // listeners get one completion signal per run.
                        OnTestConnectionCompleted();
                        
                    }, param => !_testInProgress);
                }
                return _testConnectionCommand;
            }
        }
        
        /// <summary>
        /// Validates view model instance and returns result as dictionary object containing any validation error messages.
        /// </summary>
        /// <returns>A dictionary object result.</returns>
        protected override Dictionary<string, ICollection<string>> ValidateInternal() {
            // Starts empty and stays empty when UseExistingServer is false, so no field errors are
            // reported in that mode.
            var validationResult = new Dictionary<string, ICollection<string>>();
            if (UseExistingServer) {
                if (string.IsNullOrEmpty(Host)) {
                    validationResult[this.GetPropertyName(_ => _.Host)] = new List<string> { "Host is required." };
                }
                
                // An empty name gets the required message; otherwise the name is compared
                // ordinally, ignoring case, against a reserved name, so any casing of it is
                // rejected. Each property gets at most one message.
                if (string.IsNullOrEmpty(Database)) {
                    validationResult[this.GetPropertyName(_ => _.Database)] = new List<string> { "Database is required." };
                } else if (string.Compare(Database, "ZenroVo", StringComparison.OrdinalIgnoreCase) == 0) {
                    validationResult[this.GetPropertyName(_ => _.Database)] = new List<string> { "'ZenroVo' database name is reserved. Please select other name." };
                }
                
                if (string.IsNullOrEmpty(UserName)) {
                    validationResult[this.GetPropertyName(_ => _.UserName)] = new List<string> { "User Name is required." };
                }
                
                if (string.IsNullOrEmpty(Password)) {
                    validationResult[this.GetPropertyName(_ => _.Password)] = new List<string> { "Password is required." };
                }
            }
            return validationResult;
        }

        private void OnConnectionStringChanged() {
            ConnectionStringChanged.Raise(this, EventArgs.Empty);
        }
        
        private void OnUseExistingServerChanged() {
            UseExistingServerChanged.Raise(this, EventArgs.Empty);
        }

        private void OnTestConnectionCompleted() {
            TestConnectionCompleted.Raise(this, EventArgs.Empty);
            // Raises the event before telling the command that it has finished.
            _testConnectionCommand.OnCompleted();
        }
    }
}

/*
 * Backs the features page: component choices, the administrator account and its validation.
 * Choosing the web app also selects the master component and turns administrator creation on or
 * off, and DoNotCreateUser in turn switches off all account validation. ValidateInternal returns
 * errors keyed by property name and checks email and password only when a user is to be created.
 */
using mireza.Migration.Core.Windows;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Utilities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Input;
using static PoweredBy.BA.Helpers.PasswordHelper;

namespace PoweredBy.BA.WebApp.ViewModels
{
    public class FeaturesViewModel : FeaturesViewModelBase<MainWindowViewModel>
    {
        /// <summary>
        /// Case-insensitive whole-string match (\A to \Z): a local part of allowed symbols in
        /// dot-separated segments, an @, and one or more dot-separated labels that neither start
        /// nor end with a hyphen.
        /// </summary>
        private static readonly Regex _emailPattern = new Regex(
            @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z"
            , RegexOptions.IgnoreCase);
        private bool _doNotCreateUser;
        private ICommand _helpCommand;

        private string InstallationUrl => "https://help.example/multi-server-installation-and-configuration";

        public FeaturesViewModel(MainWindowViewModel mainViewModel)
            : base(mainViewModel)
        {
            this.Title = string.Format(PoweredBy.BA.Properties.Resources.strInstallLicenseTerms, this.Model.BundleInfo.Name);

            // No account is created when modifying an installation or when the web app is not
            // selected.
            this.DoNotCreateUser = this.Model.InstallationMode == InstallationMode.Modify || !this.Model.InstallWebApp;
        }

        public bool InstallWebApp
        {
            get
            {
                return this.Model.InstallWebApp;
            }
            set
            {
                this.Model.InstallWebApp = value;
                // Master follows the web app, so setting this raises notifications for both
                // components and for the backup options.
                this.Model.InstallMaster = value;
                DoNotCreateUser = !value;
                OnPropertyChanged(this.GetPropertyName(_ => _.InstallWebApp));
                OnPropertyChanged(this.GetPropertyName(_ => _.InstallMaster));
                OnPropertyChanged(this.GetPropertyName(_ => _.ShowBackupOptions));
            }
        }

        public string AdminEmail
        {
            get { return this.Model.AdminEmail; }
            set { this.Model.AdminEmail = value; OnPropertyChanged(nameof(this.AdminEmail)); }
        }
        /// <summary>
        /// A plain property without change notification, read only when validation runs.
        /// </summary>
        public string ConfirmPassword { get; set; }

        public string AdminPassword
        {
            get { return this.Model.AdminPassword; }
            set { this.Model.AdminPassword = value; OnPropertyChanged(nameof(this.AdminPassword)); }
        }
        //Server Name
        public bool HasServerTooLong => !this.HasErrors
            && WindowsStringUtil.GetComputerNameEx(Win32Native.ComputerNameFormat.ComputerNameDnsHostname).Length > 15;

        public bool DoNotCreateUser
        {
            get
            {
                return _doNotCreateUser;
            }
            set
            {
                _doNotCreateUser = value;
                OnPropertyChanged(this.GetPropertyName(_ => _.DoNotCreateUser));
            }
        }
        public ICommand HelpCommand
        {
            get
            {
                // Created once on first access and reused; it can always execute and opens the
                // help page through the shell.
                if (_helpCommand == null)
                {
                    _helpCommand = new RelayCommand(
                        param =>
                        {
                            Process.Start(new ProcessStartInfo(InstallationUrl) { UseShellExecute = true });
                        },
                        param => true
                    );
                }
                return _helpCommand;
            }
        }

        protected override void SetBasicMode()
        {
            // Setting InstallWebApp first also selects master and turns account creation on.
            InstallWebApp = true;
            InstallSlave = true;
            InstallMaster = true;
            UseExistingSql = Model.NoSql;
        }

        protected override Dictionary<string, ICollection<string>> ValidateInternal()
        {
            Dictionary<string, ICollection<string>> errors = new();
            // When no user is created, the result is empty whatever values were entered.
            if (!DoNotCreateUser)
            {
                string propertyName = this.GetPropertyName(_ => _.AdminEmail);
                // A missing email is reported before a badly formed one, so the property gets at
                // most one message.
                if (string.IsNullOrEmpty(AdminEmail))
                {
                    errors[propertyName] = new List<string> { "Admin Email is required." };
                }
                else if (!_emailPattern.IsMatch(AdminEmail))
                {
                    errors[propertyName] = new List<string> { "Admin Email is invalid." }; ;
                }

                // Password checks stop at the first failure: required, then strength via
                // ValidatePassword, then confirmation. For example, a strong password with a
                // different confirmation reports only the mismatch.
                if (string.IsNullOrEmpty(AdminPassword))
                {
                    var passwordProperty = this.GetPropertyName(_ => _.AdminPassword);
                    errors[passwordProperty] = new List<string> { "Admin Password is required." };
                }
                else if (!ValidatePassword(AdminPassword))
                {
                    var passwordProperty = this.GetPropertyName(_ => _.AdminPassword);
                    errors[passwordProperty] = new List<string> { "Password must be at least 12 characters and include one lowercase letter, one uppercase, one special character and a number." };
                }
                else if (AdminPassword != ConfirmPassword)
                {
                    // The mismatch is attached to ConfirmPassword, not to AdminPassword.
                    var passwordProperty = this.GetPropertyName(_ => _.ConfirmPassword);
                    errors[passwordProperty] = new List<string> { "Password does not match." };
                }
            }

            return errors;
        }
    }
}

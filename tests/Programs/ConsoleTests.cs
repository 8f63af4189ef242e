using Xunit;
using System.Diagnostics;
using System.Reflection;
using mireza.Migration.Core;
using static Tests.Programs.FormDriver;

namespace Tests.Programs
{
    /// <summary>Jobs A1/A5, D1 and D2: the administration console (022 Launcher.Main,
    /// ZenroVoServiceManager.exe) and the desktop migration console (021 Program.Main, ZenroVo.exe)
    /// start under the X server the tests run in and open their main windows; D3 and D5: the desktop console
    /// imports a user list from CSV, loads it back from its configuration file and starts its migration; D4, D6, D7
    /// and D8: the desktop console's own windows and handlers driven in its domain (FormDriver).</summary>
    public class ConsoleTests
    {
        [Fact]
        public void Administration_console_opens_its_main_window()
        {
            AssertOpensWindow(ProgramProcess.Find("AdminConsole", "ZenroVoServiceManager.exe"), " Administration");
        }

        /// <summary>D1: MigrationContext's window is titled "ZenroVo" (the crash box of Program.RunApplication
        /// is too, so the users list's "Refresh" button must show as well), with no error box from loading
        /// its settings. The console runs once: started again meanwhile (Program.Main's single-instance lock),
        /// it ends and opens no second window.</summary>
        [Fact]
        public void Desktop_console_opens_its_main_window_once()
        {
            var exe = ProgramProcess.Find("MigrationConsole", "ZenroVo.exe");
            AssertOpensWindow(exe, "\"ZenroVo\"", child: "\"Refresh\"", notShown: "\"ZenroVo - Error\"", whileShown: () =>
            {
                var second = ProgramProcess.Run(exe, string.Empty, timeoutMs: 60000);
                Assert.True(second.ExitCode == 0, second.Output);
            });
        }

        /// <summary>D2: --file loads a configuration file (as the console saves it: its settings' defaults
        /// beside the two platforms); the window then carries the file's name.</summary>
        [Fact]
        public void Desktop_console_loads_the_configuration_file_given_by_file()
        {
            var file = Path.Combine(Path.GetTempPath(), $"console-{Guid.NewGuid():N}.xml");
            ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Office365, mireza.Migration.Core.MigrationPlatformImport.Office365).Save(file);
            try
            {
                AssertOpensWindow(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), $"\"ZenroVo - {Path.GetFileName(file)}\"", $"--file=\"{file}\"", notShown: "\"ZenroVo - Error\"");
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>D2 and D3: File > Open Configuration (MigrationContext.LoadConfiguration with the file the dialog
        /// gives) into the window that --file filled with two users shows just the opened file's two users; Users >
        /// Add User then adds the user of its dialog (UserEditDialog) once, in the list and in the configuration.</summary>
        [Fact]
        public void Desktop_console_opening_a_configuration_and_adding_a_user_shows_each_user_once()
        {
            var configuration = ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage);
            foreach (var name in new[] { "d2c@target.test", "d2d@target.test" })
                configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ObjectType = UserType.Mailbox, ExportName = name, ImportName = name, ProcessUser = true, ProcessMail = true });
            var opened = Path.Combine(Path.GetTempPath(), configuration.ConfigurationName + "-opened.xml");
            configuration.Save(opened);
            configuration.UserConfigurations.ForEach(u => u.ImportName = u.ExportName = u.ImportName.Replace("d2c", "d2a").Replace("d2d", "d2b"));
            try
            {
                Assert.Equal(new[] { "list: d2c@target.test", "list: d2d@target.test", "configuration: d2c@target.test", "configuration: d2d@target.test",
                    "added list: d2e@target.test", "added list: d2c@target.test", "added list: d2d@target.test",
                    "added configuration: d2c@target.test", "added configuration: d2d@target.test", "added configuration: d2e@target.test" },
                    InDesktopConsole(nameof(OpenConfiguration), configuration, opened).Where(row => !row.StartsWith("log: ")));
            }
            finally
            {
                File.Delete(opened);
            }
        }

        /// <summary>D2: a new configuration (the window opened with no file) saved after a click on a source platform's
        /// node in the settings tree (File > Save Configuration As, SaveConfiguration with the dialog's file) holds the
        /// platforms of a new configuration (Google Workspace to Google Workspace), and File > Open Configuration loads
        /// it again with no box: its documents filter "*.*" (all files, the settings' default) is valid. Then the source
        /// and target chosen in the settings grid (Common settings > Setting 1, MigrationSessionSettings, whose setters go
        /// through MigrationForm.SetExportPlatform/SetImportPlatform) are saved and opened again.</summary>
        [Fact]
        public void Desktop_console_saves_a_new_configuration_with_its_platforms_and_opens_it_again()
        {
            var file = Path.Combine(Path.GetTempPath(), $"console-new-{Guid.NewGuid():N}.xml");
            try
            {
                var rows = FormDriver.Run(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), null, typeof(ConsoleTests), nameof(SaveNewConfiguration), new[] { file }, out var dialogs);
                var saved = System.Xml.Linq.XDocument.Load(file).Descendants().Select(e => e.Attribute("MigrationPlatform")).Single(a => a != null).Value;
                Assert.True(saved == nameof(MigrationPlatformExport.Imap) && dialogs.Length == 0, saved + "\n" + string.Join("\n", dialogs.Concat(rows)));
                Assert.Equal(new[] { "Platform 1|GoogleAppsMigration|GoogleApps", "chosen|Imap|AmazonStorage", "opened|Imap|AmazonStorage|Imap" }, rows.Take(3));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>D2: the source platform of a loaded configuration (IMAP) keeps its own node of the settings tree's source
        /// server branch selectable (SelectPlatformNodes): a click on it shows its settings, with no box.</summary>
        [Fact]
        public void Desktop_console_loaded_configuration_keeps_its_source_platforms_settings_node_selectable()
        {
            var rows = InDesktopConsole(nameof(SelectSourceServerNode), ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage), out var dialogs, null, "Platform 7");
            Assert.True(rows[0] == "Platform 7|ImapSettings" && dialogs.Length == 0, string.Join("\n", dialogs.Concat(rows)));
        }

        /// <summary>D3 and D5: two users imported from a CSV file by the user list that the Users menu fills
        /// (UserConfigurationsControl.ImportUsersFromCsv), saved with an IMAP source and the Amazon S3 target
        /// and loaded back by --file; --start hands them to the ThreadController, whose first step is the
        /// licence check: with no licence key stored it refuses the migration, so no worker starts.</summary>
        [Fact]
        public void Desktop_console_starts_the_migration_of_two_users_imported_from_csv_and_the_licence_check_stops_it()
        {
            var csv = Path.Combine(Path.GetTempPath(), $"console-users-{Guid.NewGuid():N}.csv");
            File.WriteAllText(csv, "ExportName;ImportName;ImportObjectType;ProcessUser;ProcessMail\n"
                + "conn-user;mailbox-d5a@target.test;Mailbox;true;true\nconn-user2;mailbox-d5b@target.test;Mailbox;true;true\n");
            var console = System.Reflection.Assembly.LoadFrom(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"));
            var usersList = console.GetType("UserConfigurationsControl", true);
            var control = Activator.CreateInstance(usersList, true);
            usersList.GetMethod("ImportUsersFromCsv").Invoke(control, new object[] { csv });
            var users = (List<mireza.Migration.Core.UserConfiguration>)usersList.GetMethod("GetUserConfigurations").Invoke(control, null);
            File.Delete(csv);
            Assert.Equal(new[] { "mailbox-d5a@target.test", "mailbox-d5b@target.test" }, users.Select(u => u.ImportName));
            Assert.All(users, u => Assert.Equal(mireza.Migration.Core.UserType.Mailbox, u.ObjectType));

            var configuration = ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Imap, mireza.Migration.Core.MigrationPlatformImport.AmazonStorage);
            configuration.UserConfigurations = users;
            var log = RunConsoleUntilLogged(configuration, "--start", "The migration did not start", "Migration ended");
            Assert.Contains("Starting the migration of 2 users", log);
            Assert.Contains("The migration did not start: " + mireza.Migration.Core.Constants.InvalidLicense, log);
        }

        /// <summary>D5: a required value left empty (the IMAP server's address) is refused by the check that
        /// runs before a start (ConfigurationValidater through MigrationForm.ValidateConfiguration).</summary>
        [Fact]
        public void Desktop_console_refuses_to_start_a_migration_with_an_empty_required_field()
        {
            var configuration = ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport.Imap, mireza.Migration.Core.MigrationPlatformImport.AmazonStorage);
            configuration.ImapServerAddress = string.Empty;
            var log = RunConsoleUntilLogged(configuration, "--start", "configuration options that need correcting", "Starting the migration");
            Assert.Contains("Imap server address", log);
            Assert.DoesNotContain("Starting the migration", log);
        }

        /// <summary>D4: Tools > Test Connections opens the pre-flight runner of the source (ExportTestRunner, as
        /// MigrationForm.ShowPlatformDialog does) and its Start button runs the licence check first. With no
        /// licence key stored the check fails, and the runner stops before it contacts the IMAP source.</summary>
        [Fact]
        public void Desktop_console_connection_test_stops_at_the_licence_check_before_the_imap_source()
        {
            var rows = InDesktopConsole(nameof(TestConnections), ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage));
            Assert.Contains(rows, row => row.StartsWith("Licence|Failed|") && row.Contains(Constants.InvalidLicense));
            Assert.DoesNotContain(rows, row => row.Contains("IMAP"));
        }

        /// <summary>D7: Help > Check for Updates asks the address of the console's ZenroVoLatestVersionUrl
        /// setting (the administration console's stand-in of the latest-version page, answering a newer
        /// version) and opens the update dialog with that version.</summary>
        [Fact]
        public void Desktop_console_update_check_shows_the_newer_version()
        {
            var asked = new List<string>();
            var listener = LatestVersionStandIn("99.0.0.0", asked, out var url);
            try
            {
                var result = InDesktopConsole(nameof(ClickMenu), ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage),
                    out var dialogs, config => AppSetting(config, "ZenroVoLatestVersionUrl", url), "Check for &Updates");
                lock (asked) Assert.Contains("/latest-version", asked);
                Assert.True(dialogs.Length == 1 && dialogs[0].StartsWith("UpdateForm: 99.0.0.0|"), string.Join("\n", dialogs.Concat(result)));
            }
            finally
            {
                listener.Stop();
                listener.Close();
            }
        }

        /// <summary>D7: the licence window that Help > Licence shows (LicenseForm, its resource set embedded) opens
        /// and checks the licence on its own thread: with no licence key stored the check fails, the status turns
        /// dark red, no licensed platform is listed and no key is stored.</summary>
        [Fact]
        public void Desktop_console_licence_window_opens_and_its_check_finds_no_licence()
        {
            var rows = InDesktopConsole(nameof(LicenceCheck), ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage));
            Assert.True(rows[0] == "DarkRed|0|", string.Join("\n", rows));
        }

        /// <summary>D2 driver: the main window with the first configuration file loaded (as --file does), then the
        /// load of File > Open Configuration with the second file (the file dialog's choice); the users that the
        /// list shows and that the configuration holds then: "list: " and "configuration: " with import names. Then
        /// Users > Add User with the dialog's result d2e@target.test and OK; the users again, as "added ...".</summary>
        private static string[] OpenConfiguration(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, arguments[0]))
            {
                Call(window, "LoadConfiguration", arguments[1]);
                var opened = Users(window, string.Empty);
                // The dialog's OK button stops at its error icon, whose resource name is a hidden string
                // (UserEditDialog.cs:692): the dialog is answered with the user that the button would set.
                AnswerDialog = dialog =>
                {
                    if (dialog.GetType().Name != "UserEditDialog") return false;
                    Call(dialog, "SetSelectedConfiguration", new UserConfiguration(mireza.Common.UI.ConfigurationProvider.Data)
                        { ObjectType = UserType.User, ExportObjectType = UserType.User, ExportName = "d2e@target.test", ImportName = "d2e@target.test", ProcessUser = true });
                    dialog.GetType().GetProperty("DialogResult").SetValue(dialog, Enum.Parse(WinForms(console, "DialogResult"), "OK"));
                    return true;
                };
                ClickMenuItem(window, "&Add User...");
                return opened.Concat(Users(window, "added ")).ToArray();
            }
        }

        /// <summary>The users that the main window's list shows and that the configuration holds: "list: " and "configuration: " with import names.</summary>
        private static IEnumerable<string> Users(object window, string prefix) =>
            ((List<UserConfiguration>)Call(Field(window, "userConfigurationsControl"), "GetUserConfigurations")).Select(u => prefix + "list: " + u.ImportName)
                .Concat(mireza.Common.UI.ConfigurationProvider.Data.UserConfigurations.Select(u => prefix + "configuration: " + u.ImportName)).ToList();

        /// <summary>D2 driver: the main window opened with no file, a click on the first source platform node of its settings
        /// tree, then the configuration saved to the file (first argument) and opened again; "node|source|target".</summary>
        private static string[] SaveNewConfiguration(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, null))
            {
                var tree = Field(Field(window, "migrationSettingsPanel"), "tv_MigrationPlatformSelect");
                var branches = ((System.Collections.IEnumerable)Property(tree, "Nodes")).Cast<object>();
                tree.GetType().GetProperty("SelectedNode").SetValue(tree, ((System.Collections.IEnumerable)Property(branches.First(), "Nodes")).Cast<object>().First());
                var clicked = Property(Property(tree, "SelectedNode"), "Text");
                Call(window, "SaveConfiguration", arguments[0]);
                Call(window, "LoadConfiguration", arguments[0]);
                var data = mireza.Common.UI.ConfigurationProvider.Data;
                var rows = new List<string> { string.Join("|", clicked, data.MigrationPlatform, data.MigrationPlatformImport) };
                // Common settings > Setting 1 shows the session settings; its grid (the browsable properties) sets the platforms.
                tree.GetType().GetProperty("SelectedNode").SetValue(tree, ((System.Collections.IEnumerable)Property(branches.ElementAt(2), "Nodes")).Cast<object>().First());
                var shown = Property(Field(Field(window, "migrationSettingsPanel"), "pgx_Settings"), "SelectedObject");
                var grid = System.ComponentModel.TypeDescriptor.GetProperties(shown, new Attribute[] { System.ComponentModel.BrowsableAttribute.Yes });
                grid["MigrationPlatform"].SetValue(shown, MigrationPlatformExport.Imap);
                grid["MigrationPlatformImport"].SetValue(shown, MigrationPlatformImport.AmazonStorage);
                rows.Add(string.Join("|", "chosen", data.MigrationPlatform, data.MigrationPlatformImport));
                Call(window, "SaveConfiguration", arguments[0]);
                data.MigrationPlatform = MigrationPlatformExport.Zimbra;
                data.MigrationPlatformImport = MigrationPlatformImport.Dropbox;
                Call(window, "LoadConfiguration", arguments[0]);
                rows.Add(string.Join("|", "opened", data.MigrationPlatform, data.MigrationPlatformImport, Call(Field(window, "migrationSettingsPanel"), "GetMigrationPlatform")));
                return rows.ToArray();
            }
        }

        /// <summary>D2 driver: the main window with the configuration file loaded, then a click on the source server node of
        /// the given text; "node|settings" with the node then selected and the type of the object its grid shows.</summary>
        private static string[] SelectSourceServerNode(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, arguments[0]))
            {
                var panel = Field(window, "migrationSettingsPanel");
                var tree = Field(panel, "tv_MigrationPlatformSelect");
                var branch = ((System.Collections.IEnumerable)Property(tree, "Nodes")).Cast<object>().First();
                tree.GetType().GetProperty("SelectedNode").SetValue(tree, ((System.Collections.IEnumerable)Property(branch, "Nodes")).Cast<object>().Single(n => (string)Property(n, "Text") == arguments[1]));
                return new[] { string.Join("|", Property(Property(tree, "SelectedNode"), "Text"), Property(Field(panel, "pgx_Settings"), "SelectedObject").GetType().Name) };
            }
        }

        /// <summary>D3 driver: the main window with the configuration file loaded, Users > Fetch Source Users clicked, then
        /// the list exported to the CSV file (second argument) and that file imported by a new user list (Users > Import
        /// Users from CSV); "list: " with the shown users' export names and "imported: " with the imported ones'.</summary>
        private static string[] FetchAndExportUsers(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, arguments[0]))
            {
                // A third argument answers the box that asks whether the fetch resets the listed users ("No" keeps them).
                if (arguments.Length > 2)
                    AnswerDialog = dialog =>
                    {
                        dialog.GetType().GetProperty("DialogResult").SetValue(dialog, Enum.Parse(WinForms(console, "DialogResult"), arguments[2]));
                        return true;
                    };
                ClickMenuItem(window, "&Fetch Source Users");
                Call(window, "ExportUserConfigurations", arguments[1]);
                var imported = Activator.CreateInstance(console.GetType("UserConfigurationsControl", true), true);
                Call(imported, "ImportUsersFromCsv", arguments[1]);
                return ((List<UserConfiguration>)Call(Field(window, "userConfigurationsControl"), "GetUserConfigurations")).Select(u => "list: " + u.ExportName)
                    .Concat(((List<UserConfiguration>)Call(imported, "GetUserConfigurations")).Select(u => "imported: " + u.ExportName)).ToArray();
            }
        }

        /// <summary>Licence driver: the window that Help > Licence opens (ShowForm(new LicenseForm())), shown until its
        /// check has ended (the status turns dark red on a failure, within 30 s); "status colour|licensed platforms|stored key".</summary>
        private static string[] LicenceCheck(Assembly console, string[] arguments)
        {
            using (var form = (IDisposable)Activator.CreateInstance(console.GetType("LicenseForm", true)))
            {
                Call(form, "Show");
                var started = DateTime.UtcNow;
                do DoEvents(console, 100);
                while (Property(Property(Field(form, "lblStatus"), "ForeColor"), "Name").ToString() != "DarkRed" && DateTime.UtcNow - started < TimeSpan.FromSeconds(30));
                return new[] { string.Join("|", Property(Property(Field(form, "lblStatus"), "ForeColor"), "Name"), Property(Field(form, "bindingPlatforms"), "Count"),
                    mireza.Migration.Core.Windows.RegistryHelper.GetLicenseKey()) };
            }
        }

        /// <summary>D6 driver: the main window with the configuration file loaded (as --file does); the thread
        /// controller's report of the users (MigrationContext.OnUsersUpdated) fills the status view from the
        /// statistics that the worker stored; its rows as "user|export name|status|exported|state". Then the
        /// user's exported items as the results window finds them in the worker's item results (by the code of
        /// the console's ItemResultCode.Success; the window itself stays blocked, see ConsoleResultsTests):
        /// "item: " and each item's id.</summary>
        private static string[] Progress(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, arguments[0]))
            {
                Call(window, "OnUsersUpdated", null, true, false, 0);
                DoEvents(console, 200);
                var table = Call(Field(Field(window, "migrationStatusView"), "userStatisticsDataSet"), "GetUserStatisticsTable");
                var rows = ((System.Collections.IEnumerable)Property(table, "Rows")).Cast<System.Data.DataRow>()
                    .Select(row => string.Join("|", row["UserId"], row["UserExportName"], row["Status"], row["TotalExportSuccess"], row["State"])).ToList();

                // The results window's query of a user's exported items at the Success level (MigrationResultsForm.GetEntries).
                var results = mireza.Migration.Core.DbAccessFactory.Create(mireza.Common.UI.ConfigurationProvider.Data, typeof(ItemResultExport), arguments[1], true, false);
                var found = results.GetEntries(mireza.Common.TableEntry.ColumnID.ColumnName, arguments[1], mireza.Common.ItemResultCols.Code.ColumnName,
                    Convert.ToInt32(Enum.Parse(console.GetType("ItemResultCode", true), "Success")).ToString()) ?? new mireza.Common.TableEntry[0];
                return rows.Concat(found.Select(entry => "item: " + entry.Id)).ToArray();
            }
        }

        /// <summary>The main window (MigrationContext) as Program.Main opens it with --file, shown. The drivers
        /// dispose of it and never close it (its closing ends the process).</summary>
        private static object NewMainWindow(Assembly console, string file)
        {
            var options = Activator.CreateInstance(console.GetType("CommandLineOptions", true), true);
            options.GetType().GetProperty("File").SetValue(options, file);
            var window = Activator.CreateInstance(console.GetType("MigrationContext", true), options);
            Call(window, "Show");
            DoEvents(console, 200);
            return window;
        }

        /// <summary>D8 driver: the GroupWise 2014 trusted application window (as Tools > GroupWise Trusted Application
        /// opens it for a GroupWise 2014 source) with the application name (second argument), its Create button
        /// clicked; the object info that the window shows then. The admin service's certificate (third argument,
        /// the stand-in's thumbprint) is the one trusted.</summary>
        private static string[] CreateTrustedApplication(Assembly console, string[] arguments)
        {
            LoadConfiguration(arguments);
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                string.Equals(new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate).Thumbprint, arguments[2], StringComparison.OrdinalIgnoreCase);
            using (var form = (IDisposable)Activator.CreateInstance(console.GetType("GroupWise2014TrustedAppForm", true), mireza.Common.UI.ConfigurationProvider.Data))
            {
                Call(form, "Show");
                Call(form, "SetAppName", arguments[1]);
                Call(Field(form, "createButton"), "PerformClick");
                DoEvents(console, 100);
                return new[] { (string)Call(form, "GetResult") };
            }
        }

        /// <summary>Runs a driver below in the console's own domain (FormDriver) with the configuration
        /// saved to a file that the driver loads first; returns what the driver returned. The configuration's
        /// data folder is removed afterwards unless it was there before.</summary>
        internal static string[] InDesktopConsole(string driver, Configuration configuration, params string[] arguments) =>
            InDesktopConsole(driver, configuration, out _, null, arguments);

        internal static string[] InDesktopConsole(string driver, Configuration configuration, out string[] dialogs, Action<System.Xml.Linq.XDocument> configure, params string[] arguments)
        {
            var file = Path.Combine(Path.GetTempPath(), configuration.ConfigurationName + ".xml");
            configuration.Save(file);
            configuration.InitStorageContext();
            var folder = configuration.StorageContext.GetApplicationFolder(configuration.ApplicationName);
            var existed = Directory.Exists(folder);
            try
            {
                return FormDriver.Run(ProgramProcess.Find("MigrationConsole", "ZenroVo.exe"), configure, typeof(ConsoleTests), driver,
                    new[] { file }.Concat(arguments).ToArray(), out dialogs, 5);
            }
            finally
            {
                File.Delete(file);
                if (!existed)
                    try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        internal static void AppSetting(System.Xml.Linq.XDocument config, string key, string value)
        {
            var settings = config.Root.Element("appSettings");
            if (settings == null)
                config.Root.Add(settings = new System.Xml.Linq.XElement("appSettings"));
            settings.Add(new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", key), new System.Xml.Linq.XAttribute("value", value)));
        }

        /// <summary>In the console's domain: the configuration file (first argument) becomes the console's configuration.</summary>
        private static void LoadConfiguration(string[] arguments)
        {
            mireza.Common.UI.ConfigurationProvider.Data.Load(arguments[0]);
            mireza.Common.UI.ConfigurationProvider.Data.InitStorageContext();
        }

        /// <summary>D4 driver: the source's pre-flight runner, started by its Start button.</summary>
        private static string[] TestConnections(Assembly console, string[] arguments)
        {
            LoadConfiguration(arguments);
            return RunScanner(console, Activator.CreateInstance(console.GetType("ExportTestRunner", true), mireza.Common.UI.ConfigurationProvider.Data.MigrationPlatform));
        }

        /// <summary>D4 driver: the Drive readiness window (Tools > Drive Readiness Scan), its scan started by its Start button.</summary>
        private static string[] DriveReadiness(Assembly console, string[] arguments)
        {
            LoadConfiguration(arguments);
            return RunScanner(console, Activator.CreateInstance(console.GetType("DriveReadinessForm", true)));
        }

        /// <summary>Shows a pre-flight window (ScannerBaseForm), clicks its Start button, lets the window handle the
        /// tests' updates until they end, and returns its rows as "test|status|result".</summary>
        internal static string[] RunScanner(Assembly console, object form)
        {
            using ((IDisposable)form)
            {
                Call(form, "Show");
                Call(Field(form, "startButton"), "PerformClick");
                var started = DateTime.UtcNow;
                do DoEvents(console, 100);
                while (((System.Threading.Thread)Field(form, "worker"))?.IsAlive == true && DateTime.UtcNow - started < TimeSpan.FromMinutes(4));
                DoEvents(console, 0);
                return ((System.Collections.IEnumerable)Property(Field(form, "grid"), "Rows")).Cast<object>()
                    .Select(row => string.Join("|", ((System.Collections.IEnumerable)Property(row, "Cells")).Cast<object>().Select(cell => Property(cell, "Value"))))
                    .ToArray();
            }
        }

        /// <summary>Driver: the main window (MigrationContext) with the configuration file loaded, and a click on
        /// each of its menu items of the given texts (the arguments after the first) in turn; the menu items' texts as the result.</summary>
        private static string[] ClickMenu(Assembly console, string[] arguments)
        {
            using (var window = (IDisposable)NewMainWindow(console, arguments[0]))
                return arguments.Skip(1).Select(text => ClickMenuItem(window, text)).ToList().Last();
        }

        /// <summary>Clicks the main window's menu item of the given text; returns the menu items' texts.</summary>
        private static string[] ClickMenuItem(object window, string text)
        {
            var items = ((System.Collections.IEnumerable)Property(Field(window, "menuStrip"), "Items")).Cast<object>()
                .SelectMany(menu => ((System.Collections.IEnumerable)Property(menu, "DropDownItems")).Cast<object>()).ToList();
            Call(items.Single(i => (string)Property(i, "Text") == text), "PerformClick");
            return items.Select(i => (string)Property(i, "Text")).ToArray();
        }

        /// <summary>A configuration as the console saves it: its settings' defaults of the values that its
        /// settings refuse when empty (each setter shows a box) beside the two platforms; for the IMAP source
        /// and the Amazon S3 target the hosts that tests/Core/WorkerTests.cs uses.</summary>
        internal static mireza.Migration.Core.Configuration ConsoleConfiguration(mireza.Migration.Core.MigrationPlatformExport source, mireza.Migration.Core.MigrationPlatformImport target)
        {
            var name = "console-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var configuration = new mireza.Migration.Core.Configuration
            {
                ConfigurationName = name,
                ApplicationName = name,
                TraceLevel = mireza.Common.DebugLevel.Information,
                MigrationPlatform = source,
                MigrationPlatformImport = target,
                ImapServerAddress = "127.0.0.1",
                ImapServerPort = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143"),
                ImapAuthentication = mireza.Migration.Core.ImapAuthentication.UserCredentials,
                ImapTestName = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user",
                ImapTestPassword = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret",
                AmazonStorageAccessKeyImport = "S3RVER",
                AmazonStorageSecretKeyImport = "S3RVER",
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = name,
                AmazonStorageDomainNameImport = "target.test",
            };
            var from = new DateTime(2000, 1, 1);
            foreach (var (property, value) in new (string, object)[] { ("SharePointBatchSizeExport", 500), ("SharePointOnPremiseBatchSizeExport", 500),
                ("MicrosoftGraphPageSize", 999), ("MicrosoftGraphPageSizeExport", 999), ("DropboxMaximumResultsPerRequestExport", 1000),
                ("DropboxMaximumResultsPerRequest", 1000), ("DropboxFolderBatchSize", 500), ("DropboxFileBatchSize", 1000),
                ("DropboxBatchTimeoutCheck", 7200000), ("GroupWiseServerPort", 1677), ("Office365GroupTimeoutCheck", 300000), ("SharePointMaxFileSize", 16106127360L),
                ("EmailFromDate", from), ("ChatMessagesFromDate", from), ("AppointmentsFromDate", from), ("DocumentsFromDate", from) })
                typeof(mireza.Migration.Core.Configuration).GetProperty(property)?.SetValue(configuration, value);
            return configuration;
        }

        /// <summary>Saves the configuration, starts the console with --file and the arguments, and returns
        /// the console's log (the application folder's log that loading the file points it at) once a line
        /// with one of the texts is written; the window must carry the file's name.</summary>
        private static string RunConsoleUntilLogged(mireza.Migration.Core.Configuration configuration, string arguments, params string[] texts)
        {
            var file = Path.Combine(Path.GetTempPath(), configuration.ConfigurationName + ".xml");
            configuration.Save(file);
            configuration.InitStorageContext();
            var folder = configuration.StorageContext.GetApplicationFolder(configuration.ApplicationName);
            var logFile = Path.Combine(folder, configuration.ApplicationName + ".log");
            var exe = ProgramProcess.Find("MigrationConsole", "ZenroVo.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" --file=\"{file}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            var log = string.Empty;
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEndAsync();
                var error = console.StandardError.ReadToEndAsync();
                try
                {
                    for (var waited = 0; waited < 120 && !texts.Any(log.Contains) && !console.HasExited; waited++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        log = ReadShared(logFile);
                    }
                    if (console.HasExited)
                        Assert.Fail($"ZenroVo.exe ended (exit {console.ExitCode}): {output.Result}{error.Result}{log}");
                    Assert.True(texts.Any(log.Contains), $"the console logged none of: {string.Join(", ", texts)}\n{log}");
                    Assert.Contains(WindowTitles(), line => line.Contains($"\"ZenroVo - {Path.GetFileName(file)}\""));
                }
                finally
                {
                    if (!console.HasExited)
                    {
                        console.Kill();
                        console.WaitForExit(10000);
                    }
                    File.Delete(file);
                    try { Directory.Delete(folder, true); } catch (IOException) { }
                }
            }
            return log;
        }

        private static string ReadShared(string path)
        {
            if (!File.Exists(path))
                return string.Empty;
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        private static void AssertOpensWindow(string exe, string title, string arguments = "", string child = null, string notShown = null, Action whileShown = null)
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "run the tests under xvfb-run");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            using (var console = Process.Start(start))
            {
                var output = console.StandardOutput.ReadToEndAsync();
                var error = console.StandardError.ReadToEndAsync();
                try
                {
                    var shown = false;
                    for (var waited = 0; waited < 90 && !shown && !console.HasExited; waited++)
                    {
                        System.Threading.Thread.Sleep(1000);
                        var titles = WindowTitles();
                        shown = titles.Any(line => line.Contains(title)) && (child == null || titles.Any(line => line.Contains(child)));
                        if (notShown != null)
                            Assert.DoesNotContain(titles, line => line.Contains(notShown));
                    }
                    if (console.HasExited)
                        Assert.Fail($"{Path.GetFileName(exe)} ended (exit {console.ExitCode}): {output.Result}{error.Result}");
                    Assert.True(shown, $"no window titled like {title} appeared");
                    whileShown?.Invoke();
                }
                finally
                {
                    if (!console.HasExited)
                    {
                        console.Kill();
                        console.WaitForExit(10000);
                    }
                }
            }
        }

        /// <summary>The X server's windows with their names (xwininfo -root -tree).</summary>
        private static IEnumerable<string> WindowTitles()
        {
            var info = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit(10000);
                return text.Split('\n').Where(line => line.Contains("\"")).Select(line => line.Substring(line.IndexOf('"'))).ToList();
            }
        }
    }

    /// <summary>D6 and D7 on the results of two migrated users: the worker (W1) moves a folder of the Dovecot user
    /// (IMAP source) into the Amazon S3 target for each of two target users under the console's configuration; the
    /// console then reads the worker's item results from that configuration's data folder.</summary>
    public class ConsoleResultsTests : IClassFixture<ConsoleResultsTests.MigratedUser>
    {
        private readonly MigratedUser user;

        public ConsoleResultsTests(MigratedUser user)
        {
            this.user = user;
        }

        public sealed class MigratedUser : IDisposable
        {
            internal const string ImportName = "mailbox-d6@target.test", SecondImportName = "mailbox-d6b@target.test";
            internal readonly Configuration Configuration = ConsoleTests.ConsoleConfiguration(MigrationPlatformExport.Imap, MigrationPlatformImport.AmazonStorage);
            internal readonly List<string> Subjects;
            private readonly string folderName = "D6-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            public MigratedUser()
            {
                Subjects = Tests.Core.WorkerTests.CreateImapFolder(folderName, "D6", false);
                Configuration.ImapAutoMessageIds = true;
                foreach (var importName in new[] { ImportName, SecondImportName })
                    Configuration.UserConfigurations.Add(new UserConfiguration(Configuration)
                    {
                        ObjectType = UserType.Mailbox, ExportName = Configuration.ImapTestName, Password = Configuration.ImapTestPassword,
                        ImportName = importName, ProcessUser = true, ProcessMail = true,
                    });
                var file = Path.Combine(Path.GetTempPath(), Configuration.ConfigurationName + "-worker.xml");
                Configuration.Save(file);
                foreach (var importName in new[] { ImportName, SecondImportName })
                {
                    var run = ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:{importName}\"",
                        new Dictionary<string, string> { ["AMAZON_STORAGE_SERVICE_URL"] = Tests.Core.WorkerTests.S3Url }, 600000);
                    Assert.True((int)MelveVia.Grpc.Common.Models.Enums.ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
                }
                File.Delete(file);
            }

            public void Dispose()
            {
                Tests.Core.WorkerTests.DeleteImapFolder(folderName);
                Configuration.InitStorageContext();
                try { Directory.Delete(Configuration.StorageContext.GetApplicationFolder(Configuration.ApplicationName), true); } catch (IOException) { }
            }
        }

        /// <summary>D6: the status view shows the user's progress as the worker stored it (completed, state
        /// Success), and the results window's query finds the user's exported items (keyed by Message-ID) at its
        /// Success level. The results window (MigrationResultsForm) itself is not opened: its InitializeComponent
        /// names its data set with a hidden string (MigrationResultsForm.cs:835), which throws.</summary>
        [Fact]
        public void Desktop_console_status_view_and_results_query_show_what_the_worker_migrated()
        {
            var rows = ConsoleTests.InDesktopConsole("Progress", user.Configuration, MigratedUser.ImportName);
            var text = string.Join("\n", rows);
            Assert.True(rows.Any(row => row.StartsWith(MigratedUser.ImportName + "|" + user.Configuration.ImapTestName + "|") && row.EndsWith("|" + (int)MigrationState.Success)), text);
            Assert.True(rows.Count(row => row.StartsWith("item: <")) >= user.Subjects.Count, text);
        }

        /// <summary>D7: Tools > Export Results to CSV writes the user statistics and, for each user found in them, the
        /// user's item results (ItemResultExport-user.csv): with RecordAllResults, each exported item. Then Tools >
        /// Generate Summary Report starts the summary report program (023 ReportProgram.exe) from the folder of the
        /// setting ResultsGeneratorPath (under Mono in the registry folder that MONO_REGISTRY_PATH names), the folder
        /// that the service's reports take ReportLauncher.exe from: it reads the users' results and makes the report's
        /// folder "ExecutedMigrations {time}" in the results folder. It stops at the report's file, whose name holds
        /// the results time formatted by a hidden string (MigrationForm.cs:1003, StringDecoder.alt(-1609031053)), so
        /// the console then shows its error box.</summary>
        [Fact]
        public void Desktop_console_exports_each_users_item_results_to_csv_and_starts_the_summary_report_program()
        {
            user.Configuration.RecordAllResults = true;
            var registry = Tests.Service.MigrationFlowTests.RegistryOfProgramFolders(("ResultsGeneratorPath", "ReportLauncher", "ReportLauncher.exe"));
            var previous = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            string[] menu, dialogs;
            try
            {
                menu = ConsoleTests.InDesktopConsole("ClickMenu", user.Configuration, out dialogs, null, "Export Results to &CSV", "Generate Summary Re&port");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", previous);
                Directory.Delete(registry, true);
            }
            var results = user.Configuration.StorageContext.GetBaseResultsFolder(user.Configuration.ApplicationName);
            var files = Directory.GetFiles(results, "*", SearchOption.AllDirectories);
            var shown = string.Join("\n", files.Concat(dialogs).Concat(menu.Where(row => row.StartsWith("log: "))));
            var items = files.Where(f => Path.GetFileName(f) == "ItemResultExport-" + MigratedUser.ImportName + ".csv").ToList();
            Assert.True(items.Count == 1, shown);
            Assert.True(File.ReadAllLines(items[0]).Count(line => line.Contains("<")) >= user.Subjects.Count, File.ReadAllText(items[0]));
            Assert.True(Directory.GetDirectories(results, "users", SearchOption.AllDirectories).Any(d => d.Contains("/ExecutedMigrations ")), shown);
        }
    }

    /// <summary>D4, Tools > Drive Readiness Scan of a Google Workspace to Google Workspace documents migration on the
    /// Google stand-in (the service's M7 test's, DriveReadinessTests.GoogleDocumentsMigration): its Start button
    /// runs the scan's tests to the last (group members). The target domain's Drive keeps files from being shared
    /// outside it (incomingOnly): the sharing test passes for the source (outside sharing allowed with a warning)
    /// and warns for the target.</summary>
    [Collection("Google stand-in")]
    public class ConsoleDriveReadinessTests
    {
        [Fact]
        public void Desktop_console_drive_readiness_scan_runs_each_test_and_warns_of_the_targets_sharing_policy()
        {
            var folder = Path.Combine(Path.GetTempPath(), "drive-d4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var configuration = Tests.Service.DriveReadinessTests.GoogleDocumentsMigration(folder);
                var root = global::Google.Apis.LocalStandIn.LocalStandInSettings.Root;
                Directory.CreateDirectory(Path.Combine(root, "drive", "about"));
                File.WriteAllText(Path.Combine(root, "drive", "about", "target.test.json"), "{\"domainSharingPolicy\":\"incomingOnly\"}");
                configuration.ConfigurationName = configuration.ApplicationName = "console-d4-" + Guid.NewGuid().ToString("N").Substring(0, 8);

                var rows = ConsoleTests.InDesktopConsole("DriveReadiness", configuration, out _,
                    config => ConsoleTests.AppSetting(config, "GoogleStandInRoot", root)).Where(row => !row.StartsWith("log: ")).ToList();
                var text = string.Join("\n", rows);
                Assert.True(rows.Count(row => row.StartsWith(string.Format(PoweredBy.Localization.DriveReadinessTests.ExternalSharing_Testing, "source") + "|Success|")) == 1, text);
                Assert.True(rows.Count(row => row.StartsWith(string.Format(PoweredBy.Localization.DriveReadinessTests.ExternalSharing_Testing, "destination") + "|Warning|")) == 1, text);
                Assert.DoesNotContain(rows, row => row.Contains("|Failed|"));
                Assert.True(rows.Last().StartsWith(PoweredBy.Localization.DriveReadinessTests.Text_CheckingGroupMembers + "|Success|"), text);
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }

    /// <summary>D3 on a Google Workspace source on the Google stand-in (the accounts ann and admin of source.test, as
    /// GoogleWorkerTests.GoogleSource makes them): Users > Fetch Source Users lists each account once, and Users >
    /// Export Users to CSV (ExportUserConfigurations with the dialog's file) writes them in the form that Users >
    /// Import Users from CSV reads back.</summary>
    [Collection("Google stand-in")]
    public class ConsoleGoogleUsersTests
    {
        [Fact]
        public void Desktop_console_fetches_the_google_sources_users_and_exports_them_to_csv_that_imports_again()
        {
            var folder = Path.Combine(Path.GetTempPath(), "users-d3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var csv = Path.Combine(folder, "users.csv");
            try
            {
                var rows = FetchAndExportUsers(folder, csv, out var dialogs);
                var text = string.Join("\n", rows.Concat(dialogs));
                Assert.True(rows.Where(row => row.StartsWith("list: ")).OrderBy(row => row).SequenceEqual(new[] { "list: admin@source.test", "list: ann@source.test" }), text);
                Assert.True(rows.Where(row => row.StartsWith("imported: ")).OrderBy(row => row).SequenceEqual(new[] { "imported: admin@source.test", "imported: ann@source.test" }), text + "\n" + File.ReadAllText(csv));
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>D3 on a list that already holds a user (carl, whom the source does not have): Users > Fetch
        /// Source Users, answered No to resetting the listed users, adds the source's accounts and keeps carl's one
        /// row (ReloadUsers).</summary>
        [Fact]
        public void Desktop_console_fetching_the_source_users_keeps_one_row_of_the_user_already_listed()
        {
            var folder = Path.Combine(Path.GetTempPath(), "users-d3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var rows = FetchAndExportUsers(folder, Path.Combine(folder, "users.csv"), out var dialogs, "carl@source.test");
                Assert.True(rows.Where(row => row.StartsWith("list: ")).OrderBy(row => row).SequenceEqual(new[] { "list: admin@source.test", "list: ann@source.test", "list: carl@source.test" }),
                    string.Join("\n", rows.Concat(dialogs)));
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        /// <summary>The console's FetchAndExportUsers driver on a Google Workspace source of the stand-in, whose
        /// configuration holds the given users (export names) before the fetch; they are kept.</summary>
        private static string[] FetchAndExportUsers(string folder, string csv, out string[] dialogs, params string[] users)
        {
            var configuration = ConsoleTests.ConsoleConfiguration(MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.AmazonStorage);
            var google = Tests.Google.GoogleWorkerTests.GoogleSource(folder, "ann@source.test");
            foreach (var property in new[] { "GoogleExportDomain", "GoogleExportAdminName", "GoogleExportTestName", "ExportGoogleServiceAccountEmail",
                "GoogleExportAuthenticationMethod", "ExportGoogleCertificatePath", "ExportGoogleJsonPath" })
                typeof(Configuration).GetProperty(property).SetValue(configuration, typeof(Configuration).GetProperty(property).GetValue(google));
            foreach (var name in users)
                configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ObjectType = UserType.User, ExportName = name, ImportName = name, ProcessUser = true });
            var root = global::Google.Apis.LocalStandIn.LocalStandInSettings.Root;

            return ConsoleTests.InDesktopConsole("FetchAndExportUsers", configuration, out dialogs,
                config => ConsoleTests.AppSetting(config, "GoogleStandInRoot", root), users.Length > 0 ? new[] { csv, "No" } : new[] { csv });
        }
    }

    /// <summary>D8, GroupWise 2014's trusted application: the console asks the GroupWise admin service (REST over
    /// HTTPS, gwadmin-service) to create it. The admin service is a stand-in on 127.0.0.1 with a certificate made
    /// here, which answers the trusted application's object.</summary>
    public class ConsoleGroupWiseTests
    {
        [Fact]
        public void Desktop_console_creates_a_groupwise_2014_trusted_application_through_the_admin_service()
        {
            var requests = new List<string>();
            using (var admin = new HttpsStandIn("{\"name\":\"console-d8\",\"key\":\"stand-in-key\"}", requests))
            {
                var configuration = ConsoleTests.ConsoleConfiguration(MigrationPlatformExport.GroupWise2014, MigrationPlatformImport.AmazonStorage);
                configuration.GroupWiseServerAddress = "127.0.0.1";
                configuration.GroupWiseAdminPort = admin.Port;
                configuration.GroupwiseUserName = "gw-admin";
                configuration.GroupwisePassword = "gw-secret";
                var result = ConsoleTests.InDesktopConsole("CreateTrustedApplication", configuration, out var dialogs, null, "console-d8", admin.Thumbprint);
                var text = string.Join("\n", result.Concat(dialogs).Concat(requests));
                Assert.True(result[0].Contains("stand-in-key"), text);
                lock (requests)
                    Assert.True(requests.Any(r => r.StartsWith("POST /gwadmin-service/system/trustedapps ") && r.Contains("Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("gw-admin:gw-secret")))
                        && r.Contains("\"name\":\"console-d8\"")), text);
            }
        }

        /// <summary>A one-answer HTTPS server on 127.0.0.1 (a self-signed certificate made for it) that keeps each
        /// request (request line, headers, body) and answers 201 with the body given.</summary>
        private sealed class HttpsStandIn : IDisposable
        {
            private readonly System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = NewCertificate();

            public HttpsStandIn(string answer, List<string> requests)
            {
                listener.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        System.Net.Sockets.TcpClient client;
                        try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                        Task.Run(() => Serve(client, answer, requests));
                    }
                });
            }

            public int Port => ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;

            public string Thumbprint => certificate.Thumbprint;

            private void Serve(System.Net.Sockets.TcpClient client, string answer, List<string> requests)
            {
                using (client)
                using (var tls = new System.Net.Security.SslStream(client.GetStream()))
                {
                    try
                    {
                        tls.AuthenticateAsServer(certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                        var head = new System.Text.StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                        {
                            var b = tls.ReadByte();
                            if (b < 0) return;
                            head.Append((char)b);
                        }
                        var headers = head.ToString();
                        var length = headers.Split('\n').Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
                        if (headers.IndexOf("Expect: 100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
                            Write(tls, "HTTP/1.1 100 Continue\r\n\r\n");
                        var body = new byte[length];
                        for (var read = 0; read < length;)
                            read += tls.Read(body, read, length - read);
                        lock (requests) requests.Add(headers + System.Text.Encoding.UTF8.GetString(body));
                        Write(tls, $"HTTP/1.1 201 Created\r\nContent-Type: application/json\r\nContent-Length: {System.Text.Encoding.UTF8.GetByteCount(answer)}\r\nConnection: close\r\n\r\n{answer}");
                    }
                    catch (IOException) { }
                }
            }

            private static void Write(Stream stream, string text)
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }

            private static System.Security.Cryptography.X509Certificates.X509Certificate2 NewCertificate() =>
                new System.Security.Cryptography.X509Certificates.X509Certificate2(Tests.Google.GoogleWorkerTests.SelfSignedPfx("127.0.0.1"), string.Empty,
                    System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);

            public void Dispose() => listener.Stop();
        }
    }
}

/*
 * Shows a modal form that adds or edits one user mapping: a source account and type, a target
 * account and type, optional profile values, and the item kinds to migrate. The constructor fills
 * both type lists with the types the export and import platforms allow. It preselects the passed
 * type and its target type, then enables or clears each field according to the field configuration
 * for that pair. Changing either list repeats that step. On OK, both account names are checked and
 * a UserConfiguration is built from the controls and stored; the form closes with DialogResult.OK
 * only if that configuration passes its own string checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using MaterialSkin.Controls;
using PoweredBy.Domain.Utils;

internal sealed class UserEditDialog : MaterialForm
{
    private readonly MigrationPlatformExport _migrationPlatformExport;
    private readonly MigrationPlatformImport _migrationPlatformImport;
    /// <summary>
    /// Users already listed by the caller, read only by the duplicate-target check in
    /// ValidateImportNameTextBox.
    /// </summary>
    private readonly List<UserConfiguration> _userConfigurations;
    /// <summary>
    /// When true, the duplicate-target check is skipped, so a target name already in
    /// _userConfigurations is accepted.
    /// </summary>
    private readonly bool _isLookup;

    /// <summary>
    /// Null until OK builds a configuration or the caller sets one. It is also set when the later
    /// string check fails, so it can hold a rejected value while the form stays open.
    /// </summary>
    private UserConfiguration _singleUserConfiguration;

    /// <summary>
    /// Owns the ErrorProvider, so Dispose releases it along with this container.
    /// </summary>
    private IContainer components;
    private Button okButton;
    private Button cancelButton;
    private ComboBox exportTypesComboBox;
    private ComboBox importTypesComboBox;
    private Label exportTypeLabel;
    private Label importTypeLabel;
    private GroupBox accountsGroupBox;
    private TextBox importUserNameTextBox;
    private Label importUserNameLabel;
    private TextBox exportUserNameTextBox;
    private Label exportUserNameLabel;
    private GroupBox propertiesGroupBox;
    private Label passwordLabel;
    private TextBox familyNameTextBox;
    private TextBox givenNameTextBox;
    private Label familyNameLabel;
    private Label givenNameLabel;
    private CheckBox processSitesCheckBox;
    private CheckBox processDocumentsCheckBox;
    private CheckBox processTasksCheckBox;
    private CheckBox processContactsCheckBox;
    private CheckBox processMailCheckBox;
    private CheckBox processUserCheckBox;
    private TextBox documentsPathTextBox;
    private Label documentsPathLabel;
    private TextBox archivePathTextBox;
    private Label archivePathLabel;
    private TextBox passwordTextBox;
    private CheckBox processNotesCheckBox;
    private CheckBox processCalendarCheckBox;
    /// <summary>
    /// One ErrorProvider serves both account name boxes; each message is stored and read per text
    /// box.
    /// </summary>
    private ErrorProvider exportUserNameCheck;
    private CheckBox processChannelsCheckBox;

    /// <summary>
    ///     Create a new edit dialogue for a single user item
    /// </summary>
    /// <param name="migrationPlatformExport"></param>
    /// <param name="migrationPlatformImport"></param>
    /// <param name="userType"></param>
    /// <param name="userConfigurations"></param>
    /// <param name="isLookup"></param>
    public UserEditDialog(
        MigrationPlatformExport migrationPlatformExport,
        MigrationPlatformImport migrationPlatformImport,
        UserType userType,
        List<UserConfiguration> userConfigurations, bool isLookup)
    {
        _migrationPlatformExport = migrationPlatformExport;
        _migrationPlatformImport = migrationPlatformImport;
        _userConfigurations = userConfigurations;
        _isLookup = isLookup;
        // Must run before InitializeEditDialog, which writes to the controls created here.
        InitializeComponent();

        Font = SystemFonts.MessageBoxFont;
        InitializeEditDialog(userType);
        Font = SystemFonts.MessageBoxFont;
    }

    /// <summary>
    ///     Gets the selected user configuration.
    /// </summary>
    /// <returns></returns>
    public UserConfiguration GetSelectedConfiguration()
    {
        return _singleUserConfiguration;
    }

    /// <summary>
    ///     Sets the selected user configuration.
    /// </summary>
    /// <param name="userConfiguration">The selected user configuration.</param>
    public void SetSelectedConfiguration(UserConfiguration userConfiguration)
    {
        _singleUserConfiguration = userConfiguration;
    }

    private void InitializeEditDialog(UserType userType)
    {
        // A starting password is generated only for these three types. The other types leave the
        // box as the designer set it.
        // ExchangeAutodiscover and ExchangeEws are the console's own type names (no UserType member
        // of the engine has them), so the types are matched by name.
        switch (userType.ToString())
        {
            case nameof(UserType.User):
            case "ExchangeAutodiscover":
            case "ExchangeEws":
                // Ten-character starting password. InitializeFieldsEditableState runs afterwards
                // and empties the box again if the Password field is disabled for the chosen pair.
                passwordTextBox.Text = PasswordGenerator.Generate(10);
                break;
        }

        //import
        UserType importType;
        // Only StagingExchangeEws has a different target type, EwsStaging. Every other type is
        // used as both source and target.
        // StagingExchangeEws/EwsStaging are the console's own type names (no UserType member of the
        // engine has them): the staging target is taken by name when the engine defines it.
        switch (userType.ToString())
        {
            // If the engine has no EwsStaging member, TryParse fails, the guard is false and the
            // default branch uses the passed type as the target.
            case "StagingExchangeEws" when Enum.TryParse("EwsStaging", out UserType stagingType):
                importType = stagingType;
                break;
            default:
                importType = userType;
                break;
        }

        // Maps each allowed type's formatted text to its integer value, so the lists can bind by
        // Key and Value. ToDictionary throws if two types format to the same text.
        var exportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(_migrationPlatformExport, _migrationPlatformImport).ToDictionary(type => type.ToString(StringDecoder.alt(-1609036665)), type => (int)type);
        var importTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(_migrationPlatformExport, _migrationPlatformImport).ToDictionary(type => type.ToString(StringDecoder.alt(-1609036665)), type => (int)type);

        // The export list preselects the passed type; the import list preselects the target type
        // chosen by the switch.
        SetupComboBox(exportTypesComboBox, exportTypes, userType);
        SetupComboBox(importTypesComboBox, importTypes, importType);

        // Sets field states for the starting pair; after this, the SelectedIndexChanged handlers
        // keep them in step with the lists.
        InitializeFieldsEditableState(userType, importType);
    }

    private void SetupComboBox(ComboBox cbx, Dictionary<string, int> itemsSource, UserType selectedType)
    {
        var type = selectedType;

        cbx.DisplayMember = "Key";
        cbx.ValueMember = "Value";

        // A BindingSource over the dictionary exposes its KeyValuePair entries, which is why the
        // display and value members are "Key" and "Value".
        cbx.DataSource = new BindingSource(itemsSource, null);

        // The entry is found by integer value because the list stores each type as an int.
        cbx.SelectedItem = itemsSource.FirstOrDefault(x => x.Value == (int)type);

        // Attached after binding and preselection, so filling this list does not trigger it. It
        // reads both lists, so a change in either recomputes states for the current export/import
        // pair.
        cbx.SelectedIndexChanged += (sender, args) => InitializeFieldsEditableState((UserType)(int)exportTypesComboBox.SelectedValue, (UserType)(int)importTypesComboBox.SelectedValue);
    }

    /// <summary>
    /// Asks the configuration, for this export/import pair and the recoverable-mail setting, which
    /// columns apply, and enables each matching control. The given and family name boxes share one
    /// column.
    /// </summary>
    private void InitializeFieldsEditableState(UserType exportType, UserType importType)
    {
        var fieldsState = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(_migrationPlatformExport, _migrationPlatformImport, exportType, importType, ConfigurationProvider.Data.ExchangeWsIncludeRecoverableMailItems);

        SetControlState(passwordTextBox, fieldsState[MigrationItemColumnName.Password]);
        SetControlState(archivePathTextBox, fieldsState[MigrationItemColumnName.ArchivePath]);
        SetControlState(documentsPathTextBox, fieldsState[MigrationItemColumnName.DocumentsPath]);
        // The given and family names make up the name column of the platform tables.
        SetControlState(givenNameTextBox, fieldsState[MigrationItemColumnName.Name]);
        SetControlState(familyNameTextBox, fieldsState[MigrationItemColumnName.Name]);
        SetControlState(processMailCheckBox, fieldsState[MigrationItemColumnName.Mail]);
        SetControlState(processCalendarCheckBox, fieldsState[MigrationItemColumnName.Calendar]);
        SetControlState(processDocumentsCheckBox, fieldsState[MigrationItemColumnName.Drive]);
        SetControlState(processContactsCheckBox, fieldsState[MigrationItemColumnName.Contacts]);
        SetControlState(processTasksCheckBox, fieldsState[MigrationItemColumnName.Tasks]);
        SetControlState(processNotesCheckBox, fieldsState[MigrationItemColumnName.Notes]);
        SetControlState(processSitesCheckBox, fieldsState[MigrationItemColumnName.Sites]);
        SetControlState(processChannelsCheckBox, fieldsState[MigrationItemColumnName.Channels]);
    }

    /// <summary>
    /// A null state counts as false: the control is disabled and, if it is a text box, emptied, so
    /// OK reads an empty string from it. Check boxes keep their Checked value while disabled.
    /// </summary>
    private void SetControlState(Control control, bool? state)
    {
        control.Enabled = state.GetValueOrDefault();
        if (state.GetValueOrDefault() == false)
        {
            if (control is TextBox)
            {
                control.Text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Both validators run before the test rather than in a short-circuit, so each empty or
    /// duplicate box gets its own error icon.
    /// </summary>
    private void OnOkButtonClick(object sender, EventArgs e)
    {
        var exportNameValid = ValidateExportNameTextBox();
        var importNameValid = ValidateImportNameTextBox();

        if (exportNameValid && importNameValid)
        {
            // Copies every control, enabled or not; disabled text boxes are already empty from
            // SetControlState.
            SetSelectedConfiguration(
new UserConfiguration(ConfigurationProvider.Data)
                    {
                        ExportObjectType = (UserType) (int) exportTypesComboBox.SelectedValue,
                        ObjectType = (UserType) (int) importTypesComboBox.SelectedValue,
                        ExportName = exportUserNameTextBox.Text,
                        ImportName = importUserNameTextBox.Text,
                        FamilyName = familyNameTextBox.Text,
                        ArchivePath = archivePathTextBox.Text,
                        DocumentsPath = documentsPathTextBox.Text,
                        GivenName = givenNameTextBox.Text,
                        Password = passwordTextBox.Text,
                        ProcessUser = processUserCheckBox.Checked,
                        ProcessCalendar = processCalendarCheckBox.Checked,
                        ProcessMail = processMailCheckBox.Checked,
                        ProcessContacts = processContactsCheckBox.Checked,
                        ProcessTasks = processTasksCheckBox.Checked,
                        ProcessSites = processSitesCheckBox.Checked,
                        ProcessChannels = processChannelsCheckBox.Checked,
                        ProcessNotes = processNotesCheckBox.Checked,
                        ProcessDocuments = processDocumentsCheckBox.Checked
                    });

            // For the SharepointCrawl source type, leading slashes are stripped from the export
            // name; for example, "/sites/a" becomes "sites/a".
            if (GetSelectedConfiguration().ExportObjectType.ToString() == "SharepointCrawl")
            {
                GetSelectedConfiguration().ExportName = GetSelectedConfiguration().ExportName.TrimStart('/');
            }

            string validationMessage;
            // On failure, validationMessage names the offending field, and that name is put into
            // the error text.
            if (GetSelectedConfiguration().AreStringFieldValuesInvalid(out validationMessage))
            {
                MessageBox.Show(
                    $"The target user '{GetSelectedConfiguration().ImportName}' has an invalid character(s) in the {validationMessage} field. \r\n\r\nPlease correct these invalid values and then save the changes again.",
                    "ZenroVo - Validation Failed",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                // The form's own DialogResult is not set on this path, so the form stays open for
                // corrections.
                okButton.DialogResult = DialogResult.None;
            }
            else
            {
                // Setting the form's DialogResult closes the modal form; the caller then reads
                // GetSelectedConfiguration.
                DialogResult = DialogResult.OK;
            }
        }
        else
        {
            // Builds one line per failed box from the error text the validators stored on the
            // shared ErrorProvider.
            var message = string.Empty;

            if (exportNameValid == false)
            {
                message += string.Format(@"{0}{1}", exportUserNameCheck.GetError(exportUserNameTextBox), Environment.NewLine);
            }

            if (importNameValid == false)
            {
                message += string.Format(@"{0}{1}", exportUserNameCheck.GetError(importUserNameTextBox), Environment.NewLine);
            }

            MessageBox.Show(message, "ZenroVo - Validation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            okButton.DialogResult = DialogResult.None;
        }
    }

    private void OnExportUserNameTextBoxValidating(object sender, CancelEventArgs e)
    {
        ValidateExportNameTextBox();
    }

    private void OnImportUserNameTextBoxValidating(object sender, CancelEventArgs e)
    {
        ValidateImportNameTextBox();
    }

    /// <summary>
    /// Clears the earlier error first, so the icon disappears once the box has text. Only null or
    /// empty text fails; whitespace passes.
    /// </summary>
    private bool ValidateExportNameTextBox()
    {
        var result = false;

        exportUserNameCheck.SetError(exportUserNameTextBox, string.Empty);

        if (string.IsNullOrEmpty(exportUserNameTextBox.Text))
        {
            exportUserNameCheck.SetIconPadding(exportUserNameTextBox, 5);
            exportUserNameCheck.SetError(exportUserNameTextBox, @"A value is required");
            return result;
        }

        result = true;
        return result;
    }

    /// <summary>
    /// Does the same empty check as the export box, plus a case-insensitive duplicate check when
    /// _isLookup is false. For example, "ALICE" is rejected if a listed user has ImportName
    /// "alice".
    /// </summary>
    private bool ValidateImportNameTextBox()
    {
        var result = false;

        exportUserNameCheck.SetError(importUserNameTextBox, string.Empty);

        if (string.IsNullOrEmpty(importUserNameTextBox.Text))
        {
            exportUserNameCheck.SetIconPadding(importUserNameTextBox, 5);
            exportUserNameCheck.SetError(importUserNameTextBox, @"A value is required");
            return result;
        }

        if (_isLookup == false && _userConfigurations.Any(u => string.Compare(u.ImportName, importUserNameTextBox.Text, StringComparison.OrdinalIgnoreCase) == 0))
        {
            exportUserNameCheck.SetIconPadding(importUserNameTextBox, 5);
            exportUserNameCheck.SetError(importUserNameTextBox, @"Target account is already listed.");
            return result;
        }

        result = true;
        return result;
    }

    /// <summary>
    /// Disposes the components container, and with it the ErrorProvider, before the base form is
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and places every control. Layout is suspended on the group boxes and the form while
    /// children are added, and resumed at the end. The ErrorProvider's setup is bracketed by
    /// BeginInit and EndInit. OK is wired to OnOkButtonClick, and the name boxes to their
    /// Validating handlers. Cancel closes the form through its own DialogResult.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var resources = new ComponentResourceManager(typeof(UserEditDialog));
        okButton = new Button();
        cancelButton = new Button();
        exportTypesComboBox = new ComboBox();
        importTypesComboBox = new ComboBox();
        exportTypeLabel = new Label();
        importTypeLabel = new Label();
        accountsGroupBox = new GroupBox();
        importUserNameTextBox = new TextBox();
        importUserNameLabel = new Label();
        exportUserNameTextBox = new TextBox();
        exportUserNameLabel = new Label();
        propertiesGroupBox = new GroupBox();
        processNotesCheckBox = new CheckBox();
        processCalendarCheckBox = new CheckBox();
        processSitesCheckBox = new CheckBox();
        processDocumentsCheckBox = new CheckBox();
        processTasksCheckBox = new CheckBox();
        processContactsCheckBox = new CheckBox();
        processMailCheckBox = new CheckBox();
        processUserCheckBox = new CheckBox();
        documentsPathTextBox = new TextBox();
        documentsPathLabel = new Label();
        archivePathTextBox = new TextBox();
        archivePathLabel = new Label();
        passwordTextBox = new TextBox();
        passwordLabel = new Label();
        familyNameTextBox = new TextBox();
        givenNameTextBox = new TextBox();
        familyNameLabel = new Label();
        givenNameLabel = new Label();
        exportUserNameCheck = new ErrorProvider(components);
        processChannelsCheckBox = new CheckBox();
        accountsGroupBox.SuspendLayout();
        propertiesGroupBox.SuspendLayout();
        ((ISupportInitialize)exportUserNameCheck).BeginInit();
        SuspendLayout();
        //
        // okButton
        //
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(298, 401);
        okButton.Name = StringDecoder.alt(-1608996752);
        okButton.Size = new Size(75, 26);
        okButton.TabIndex = 0;
        okButton.Text = StringDecoder.alt(-1609023747);
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OnOkButtonClick;
        //
        // cancelButton
        //
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(379, 401);
        cancelButton.Name = StringDecoder.alt(-1608996737);
        cancelButton.Size = new Size(75, 26);
        cancelButton.TabIndex = 1;
        cancelButton.Text = StringDecoder.alt(-1608996782);
        cancelButton.UseVisualStyleBackColor = true;
        //
        // exportTypesComboBox
        //
        exportTypesComboBox.FormattingEnabled = true;
        exportTypesComboBox.Location = new Point(77, 19);
        exportTypesComboBox.Name = StringDecoder.alt(-1608996769);
        exportTypesComboBox.Size = new Size(121, 21);
        exportTypesComboBox.TabIndex = 0;
        //
        // importTypesComboBox
        //
        importTypesComboBox.FormattingEnabled = true;
        importTypesComboBox.Location = new Point(295, 19);
        importTypesComboBox.Name = StringDecoder.alt(-1608996808);
        importTypesComboBox.Size = new Size(121, 21);
        importTypesComboBox.TabIndex = 1;
        //
        // exportTypeLabel
        //
        exportTypeLabel.AutoSize = true;
        exportTypeLabel.Location = new Point(6, 22);
        exportTypeLabel.Name = StringDecoder.alt(-1608996847);
        exportTypeLabel.Size = new Size(64, 13);
        exportTypeLabel.TabIndex = 6;
        exportTypeLabel.Text = StringDecoder.alt(-1608996857);
        //
        // importTypeLabel
        //
        importTypeLabel.AutoSize = true;
        importTypeLabel.Location = new Point(226, 22);
        importTypeLabel.Name = StringDecoder.alt(-1608994823);
        importTypeLabel.Size = new Size(63, 13);
        importTypeLabel.TabIndex = 7;
        importTypeLabel.Text = StringDecoder.alt(-1608994833);
        //
        // accountsGroupBox
        //
        accountsGroupBox.BackColor = Color.White;
        accountsGroupBox.Controls.Add(importUserNameTextBox);
        accountsGroupBox.Controls.Add(importUserNameLabel);
        accountsGroupBox.Controls.Add(exportUserNameTextBox);
        accountsGroupBox.Controls.Add(exportUserNameLabel);
        accountsGroupBox.Controls.Add(importTypesComboBox);
        accountsGroupBox.Controls.Add(importTypeLabel);
        accountsGroupBox.Controls.Add(exportTypesComboBox);
        accountsGroupBox.Controls.Add(exportTypeLabel);
        accountsGroupBox.Location = new Point(12, 71);
        accountsGroupBox.Name = StringDecoder.alt(-1608994879);
        accountsGroupBox.Size = new Size(443, 82);
        accountsGroupBox.TabIndex = 8;
        accountsGroupBox.TabStop = false;
        accountsGroupBox.Text = StringDecoder.alt(-1608994882);
        //
        // importUserNameTextBox
        //
        importUserNameTextBox.Location = new Point(295, 54);
        importUserNameTextBox.Name = StringDecoder.alt(-1608994924);
        importUserNameTextBox.Size = new Size(121, 20);
        importUserNameTextBox.TabIndex = 3;
        importUserNameTextBox.Validating += OnImportUserNameTextBoxValidating;
        //
        // importUserNameLabel
        //
        importUserNameLabel.AutoSize = true;
        importUserNameLabel.Location = new Point(226, 57);
        importUserNameLabel.Name = StringDecoder.alt(-1608994932);
        importUserNameLabel.Size = new Size(67, 13);
        importUserNameLabel.TabIndex = 10;
        importUserNameLabel.Text = StringDecoder.alt(-1609009030);
        //
        // exportUserNameTextBox
        //
        exportUserNameTextBox.Location = new Point(77, 54);
        exportUserNameTextBox.Name = StringDecoder.alt(-1608994974);
        exportUserNameTextBox.Size = new Size(121, 20);
        exportUserNameTextBox.TabIndex = 2;
        exportUserNameTextBox.Validating += OnExportUserNameTextBoxValidating;
        //
        // exportUserNameLabel
        //
        exportUserNameLabel.AutoSize = true;
        exportUserNameLabel.Location = new Point(6, 57);
        exportUserNameLabel.Name = StringDecoder.alt(-1608994982);
        exportUserNameLabel.Size = new Size(68, 13);
        exportUserNameLabel.TabIndex = 8;
        exportUserNameLabel.Text = StringDecoder.alt(-1609008986);
        //
        // propertiesGroupBox
        //
        propertiesGroupBox.BackColor = Color.White;
        propertiesGroupBox.Controls.Add(processChannelsCheckBox);
        propertiesGroupBox.Controls.Add(processNotesCheckBox);
        propertiesGroupBox.Controls.Add(processCalendarCheckBox);
        propertiesGroupBox.Controls.Add(processSitesCheckBox);
        propertiesGroupBox.Controls.Add(processDocumentsCheckBox);
        propertiesGroupBox.Controls.Add(processTasksCheckBox);
        propertiesGroupBox.Controls.Add(processContactsCheckBox);
        propertiesGroupBox.Controls.Add(processMailCheckBox);
        propertiesGroupBox.Controls.Add(processUserCheckBox);
        propertiesGroupBox.Controls.Add(documentsPathTextBox);
        propertiesGroupBox.Controls.Add(documentsPathLabel);
        propertiesGroupBox.Controls.Add(archivePathTextBox);
        propertiesGroupBox.Controls.Add(archivePathLabel);
        propertiesGroupBox.Controls.Add(passwordTextBox);
        propertiesGroupBox.Controls.Add(passwordLabel);
        propertiesGroupBox.Controls.Add(familyNameTextBox);
        propertiesGroupBox.Controls.Add(givenNameTextBox);
        propertiesGroupBox.Controls.Add(familyNameLabel);
        propertiesGroupBox.Controls.Add(givenNameLabel);
        propertiesGroupBox.Location = new Point(12, 162);
        propertiesGroupBox.Name = StringDecoder.alt(-1608995024);
        propertiesGroupBox.Size = new Size(442, 221);
        propertiesGroupBox.TabIndex = 9;
        propertiesGroupBox.TabStop = false;
        propertiesGroupBox.Text = StringDecoder.alt(-1608995053);
        //
        // processNotesCheckBox
        //
        processNotesCheckBox.AutoSize = true;
        processNotesCheckBox.Location = new Point(9, 198);
        processNotesCheckBox.Name = StringDecoder.alt(-1608995057);
        processNotesCheckBox.Size = new Size(54, 17);
        processNotesCheckBox.TabIndex = 11;
        processNotesCheckBox.Text = StringDecoder.alt(-1609007334);
        processNotesCheckBox.UseVisualStyleBackColor = true;
        //
        // processCalendarCheckBox
        //
        processCalendarCheckBox.AutoSize = true;
        processCalendarCheckBox.Location = new Point(265, 176);
        processCalendarCheckBox.Name = StringDecoder.alt(-1608995101);
        processCalendarCheckBox.Size = new Size(68, 17);
        processCalendarCheckBox.TabIndex = 9;
        processCalendarCheckBox.Text = StringDecoder.alt(-1609035449);
        processCalendarCheckBox.UseVisualStyleBackColor = true;
        //
        // processSitesCheckBox
        //
        processSitesCheckBox.AutoSize = true;
        processSitesCheckBox.Location = new Point(339, 176);
        processSitesCheckBox.Name = StringDecoder.alt(-1608995110);
        processSitesCheckBox.Size = new Size(49, 17);
        processSitesCheckBox.TabIndex = 10;
        processSitesCheckBox.Text = StringDecoder.alt(-1609035594);
        processSitesCheckBox.UseVisualStyleBackColor = true;
        //
        // processDocumentsCheckBox
        //
        processDocumentsCheckBox.AutoSize = true;
        processDocumentsCheckBox.Location = new Point(76, 198);
        processDocumentsCheckBox.Name = StringDecoder.alt(-1608995122);
        processDocumentsCheckBox.Size = new Size(51, 17);
        processDocumentsCheckBox.TabIndex = 12;
        processDocumentsCheckBox.Text = StringDecoder.alt(-1609035574);
        processDocumentsCheckBox.UseVisualStyleBackColor = true;
        //
        // processTasksCheckBox
        //
        processTasksCheckBox.AutoSize = true;
        processTasksCheckBox.Location = new Point(204, 176);
        processTasksCheckBox.Name = StringDecoder.alt(-1608995166);
        processTasksCheckBox.Size = new Size(55, 17);
        processTasksCheckBox.TabIndex = 8;
        processTasksCheckBox.Text = StringDecoder.alt(-1609035685);
        processTasksCheckBox.UseVisualStyleBackColor = true;
        //
        // processContactsCheckBox
        //
        processContactsCheckBox.AutoSize = true;
        processContactsCheckBox.Location = new Point(130, 176);
        processContactsCheckBox.Name = StringDecoder.alt(-1608995178);
        processContactsCheckBox.Size = new Size(68, 17);
        processContactsCheckBox.TabIndex = 7;
        processContactsCheckBox.Text = StringDecoder.alt(-1609035466);
        processContactsCheckBox.UseVisualStyleBackColor = true;
        //
        // processMailCheckBox
        //
        processMailCheckBox.AutoSize = true;
        processMailCheckBox.Location = new Point(76, 175);
        processMailCheckBox.Name = StringDecoder.alt(-1608995187);
        processMailCheckBox.Size = new Size(45, 17);
        processMailCheckBox.TabIndex = 6;
        processMailCheckBox.Text = StringDecoder.alt(-1609007235);
        processMailCheckBox.UseVisualStyleBackColor = true;
        //
        // processUserCheckBox
        //
        processUserCheckBox.AutoSize = true;
        processUserCheckBox.Checked = true;
        processUserCheckBox.CheckState = CheckState.Checked;
        processUserCheckBox.Location = new Point(9, 175);
        processUserCheckBox.Name = StringDecoder.alt(-1608995232);
        processUserCheckBox.Size = new Size(61, 17);
        processUserCheckBox.TabIndex = 5;
        processUserCheckBox.Text = StringDecoder.alt(-1609008944);
        processUserCheckBox.UseVisualStyleBackColor = true;
        //
        // documentsPathTextBox
        //
        documentsPathTextBox.Location = new Point(156, 144);
        documentsPathTextBox.Name = StringDecoder.alt(-1608995242);
        documentsPathTextBox.Size = new Size(260, 20);
        documentsPathTextBox.TabIndex = 4;
        //
        // documentsPathLabel
        //
        documentsPathLabel.AutoSize = true;
        documentsPathLabel.Location = new Point(6, 147);
        documentsPathLabel.Name = StringDecoder.alt(-1608995279);
        documentsPathLabel.Size = new Size(86, 13);
        documentsPathLabel.TabIndex = 19;
        documentsPathLabel.Text = StringDecoder.alt(-1609007210);
        //
        // archivePathTextBox
        //
        archivePathTextBox.Location = new Point(156, 115);
        archivePathTextBox.Name = StringDecoder.alt(-1608995286);
        archivePathTextBox.Size = new Size(260, 20);
        archivePathTextBox.TabIndex = 3;
        //
        // archivePathLabel
        //
        archivePathLabel.AutoSize = true;
        archivePathLabel.Location = new Point(6, 118);
        archivePathLabel.Name = StringDecoder.alt(-1609015058);
        archivePathLabel.Size = new Size(68, 13);
        archivePathLabel.TabIndex = 17;
        archivePathLabel.Text = StringDecoder.alt(-1609007153);
        //
        // passwordTextBox
        //
        passwordTextBox.Location = new Point(156, 85);
        passwordTextBox.Name = StringDecoder.alt(-1608995325);
        passwordTextBox.Size = new Size(260, 20);
        passwordTextBox.TabIndex = 2;
        //
        // passwordLabel
        //
        passwordLabel.AutoSize = true;
        passwordLabel.Location = new Point(6, 88);
        passwordLabel.Name = StringDecoder.alt(-1608995355);
        passwordLabel.Size = new Size(131, 13);
        passwordLabel.TabIndex = 15;
        passwordLabel.Text = StringDecoder.alt(-1608995387);
        //
        // familyNameTextBox
        //
        familyNameTextBox.Location = new Point(156, 54);
        familyNameTextBox.Name = StringDecoder.alt(-1608995422);
        familyNameTextBox.Size = new Size(260, 20);
        familyNameTextBox.TabIndex = 1;
        //
        // givenNameTextBox
        //
        givenNameTextBox.Location = new Point(156, 25);
        givenNameTextBox.Name = StringDecoder.alt(-1608995447);
        givenNameTextBox.Size = new Size(260, 20);
        givenNameTextBox.TabIndex = 0;
        //
        // familyNameLabel
        //
        familyNameLabel.AutoSize = true;
        familyNameLabel.Location = new Point(6, 57);
        familyNameLabel.Name = StringDecoder.alt(-1608995473);
        familyNameLabel.Size = new Size(148, 13);
        familyNameLabel.TabIndex = 13;
        familyNameLabel.Text = StringDecoder.alt(-1608995532);
        //
        // givenNameLabel
        //
        givenNameLabel.AutoSize = true;
        givenNameLabel.Location = new Point(6, 28);
        givenNameLabel.Name = StringDecoder.alt(-1608995561);
        givenNameLabel.Size = new Size(122, 13);
        givenNameLabel.TabIndex = 12;
        givenNameLabel.Text = StringDecoder.alt(-1608995596);
        //
        // exportUserNameCheck
        //
        exportUserNameCheck.ContainerControl = this;
        exportUserNameCheck.Icon = (Icon)resources.GetObject(StringDecoder.alt(-1608995601));
        //
        // processChannelsCheckBox
        //
        processChannelsCheckBox.AutoSize = true;
        processChannelsCheckBox.Location = new Point(130, 198);
        processChannelsCheckBox.Name = StringDecoder.alt(-1608995640);
        processChannelsCheckBox.Size = new Size(65, 17);
        processChannelsCheckBox.TabIndex = 20;
        processChannelsCheckBox.Text = StringDecoder.alt(-1608995650);
        processChannelsCheckBox.UseVisualStyleBackColor = true;
        //
        // UserEditDialog
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(466, 436);
        Controls.Add(propertiesGroupBox);
        Controls.Add(accountsGroupBox);
        Controls.Add(cancelButton);
        Controls.Add(okButton);
        Icon = (Icon)resources.GetObject(StringDecoder.alt(-1608995668));
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringDecoder.alt(-1608995683);
        ShowInTaskbar = false;
        Sizable = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringDecoder.alt(-1608995718);
        accountsGroupBox.ResumeLayout(false);
        accountsGroupBox.PerformLayout();
        propertiesGroupBox.ResumeLayout(false);
        propertiesGroupBox.PerformLayout();
        ((ISupportInitialize)exportUserNameCheck).EndInit();
        ResumeLayout(false);
    }
}

/*
 * Hosts a split view where a tree of platform nodes on the left decides which settings object the
 * property grid on the right edits. The constructor runs ConfigurePlatformsSelection, which
 * records which child nodes each export or import platform enables. SelectPlatformNodes applies
 * those records to the tree by greying nodes and tagging them true or false. Selecting a node runs
 * TvBeforeSelect, which refuses nodes tagged false, and then TvAfterSelect, which maps the node
 * Name to one settings object. SyncAllSettings moves every settings object to or from
 * ConfigurationProvider.Data by matching property names through reflection. Initialize must run
 * before anything reads the settings fields, because they are null until then.
 */
using mireza.Common.UI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// User control for migration configuration settings.
/// </summary>
public sealed class MigrationSettingsPanel : UserControl
{
	#region ivar
	/// <summary>
	/// Set by Initialize and called only from TvBeforeSelect, to tell the user why a greyed node
	/// cannot be selected.
	/// </summary>
	private Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> _displayInformationMessage;
	/// <summary>
	/// The autoBackupToLogAct delegate passed to Initialize.
	/// PropertyGridSettingsPropertyValueChanged calls it after a grid edit.
	/// </summary>
	private Action _platformChangeCallback;
	/// <summary>
	/// True only while SyncAllSettings runs. During that time SetMigrationPlatform and
	/// SetMigrationPlatformImport leave ExchangeWsRequestVersion untouched, so versions loaded from
	/// the configuration are not replaced by ones derived from the platform.
	/// </summary>
	private bool _platformInitMode;

	/// <summary>
	/// Each settings field below is null until Initialize assigns a fresh instance. TvAfterSelect
	/// puts one of them into the grid, and SyncAllSettings copies all of them to or from
	/// ConfigurationProvider.Data.
	/// </summary>
	private ExportOptionsSettings _exportOptions;
	private ImportOptionsSettings _importOptions;
	private PstArchiveOptions _folderOptions;
	private FileSystemArchiveSettings _mailOptions;
	private MigrationSettings2 _reportOptions;
	private CalendarSettings _calendarOptions;
	private ContactSettings _contactOptions;
	private MigrationOptions _taskOptions;
	private NotesMigrationOptions _resultOptions;
	private ScheduleSettings _scheduleOptions;
	private GroupWiseConnectionSettings _sessionState;
	private MigrationSettings3 _platformState;
	private ExchangeSettings _throttleOptions;
	private ScalixSettings _filterOptions;
	private GoogleExportSettings _mappingOptions;
	private ExchangeSettings2 _exchangeWsSourceOptions;
	private NotesServerSettings _retryOptions;
	private ImapSettings _deliveryOptions;
	private LoggingSettings _loggingOptions;
	private OutlookAccountSettings _progressOptions;
	private YahooCredentials _errorOptions;
	private MigrationRunnerSettings _migrationRunner;
	private ClientSettings _clientOptions;
	private ZimbraSettings _schedulerOptions;
	private DocumentSettings _threadOptions;
	private ExchangeSettings2 _exchangeWsImportOptions;
	private MigrationSettings _credentialOptions;
	private DropboxSettings2 _connectionOptions;
	private DropboxExportSettings _consumerOptions;
	private DropboxSettings _exportSettings;
	private DropboxOptions _importSettings;
	private BoxSettings _cacheOptions;
	private DocumentSettings2 _userMapping;
	private OutputSettings _outputOptions;
	private SharePointOnPremiseSettings _commonOptions;
	private ReportSettings _generalOptions;
	private MigrationSessionSettings _migrationSession;
	private MigrationSettings4 _importMapping;

	private IContainer components;
	private SplitContainer splitContainer;
	/// <summary>
	/// Children are matched by Name, which holds a PlatformNodeType or PlatformNodeKey member name,
	/// never by Text. Tag is null, true or false, and only ChangeNodeSelectionState sets it.
	/// </summary>
	private TreeView tv_MigrationPlatformSelect;
	/// <summary>
	/// One grid is shared by every node. Only SelectedObject and Visible change as the selection
	/// moves.
	/// </summary>
	private PropertyGridEx pgx_Settings;
	private Label lbl_MigrationTypeLabel;

	/// <summary>
	/// Filled once by ConfigurePlatformsSelection from the constructor. SelectPlatformNodes
	/// searches it in list order and takes the first definition that lists the current platform.
	/// </summary>
	private readonly List<ExportNodeDefinition> _exportPlatformNodes = new List<ExportNodeDefinition>();
	private readonly List<ImportNodeDefinition> _importPlatformNodes = new List<ImportNodeDefinition>();
	#endregion

	#region .ctor

	/// <summary>
	/// Default constructor.
	/// </summary>
	public MigrationSettingsPanel()
	{
		// Must run before ConfigurePlatformsSelection and Initialize, because both rely on the
		// tree nodes and controls created here.
		InitializeComponent();
		Font = SystemFonts.MessageBoxFont;
		// Only fills the two definition lists. The tree keeps its default colours and null tags
		// until SelectPlatformNodes is called.
		ConfigurePlatformsSelection();
	}

	#endregion .ctor

	#region Properties

	/// <summary>
	/// The Get/Set pairs below read and write their backing field directly, with no validation or
	/// events. A getter called before Initialize returns null.
	/// </summary>
	internal ExportOptionsSettings GetExportOptions()
	{
		return _exportOptions;
	}

	internal void SetExportOptions(ExportOptionsSettings value)
	{
		_exportOptions = value;
	}

	internal ImportOptionsSettings GetImportOptions()
	{
		return _importOptions;
	}

	internal void SetImportOptions(ImportOptionsSettings value)
	{
		_importOptions = value;
	}

	internal PstArchiveOptions GetFolderOptions()
	{
		return _folderOptions;
	}

	internal void SetFolderOptions(PstArchiveOptions value)
	{
		_folderOptions = value;
	}

	internal FileSystemArchiveSettings GetMailOptions()
	{
		return _mailOptions;
	}

	internal void SetMailOptions(FileSystemArchiveSettings value)
	{
		_mailOptions = value;
	}

	internal MigrationSettings2 GetReportOptions()
	{
		return _reportOptions;
	}

	internal void SetReportOptions(MigrationSettings2 value)
	{
		_reportOptions = value;
	}

	internal CalendarSettings GetCalendarOptions()
	{
		return _calendarOptions;
	}

	internal void SetCalendarOptions(CalendarSettings value)
	{
		_calendarOptions = value;
	}

	internal ContactSettings GetContactOptions()
	{
		return _contactOptions;
	}

	internal void SetContactOptions(ContactSettings value)
	{
		_contactOptions = value;
	}

	internal MigrationOptions GetTaskOptions()
	{
		return _taskOptions;
	}

	internal void SetTaskOptions(MigrationOptions value)
	{
		_taskOptions = value;
	}

	internal NotesMigrationOptions GetResultOptions()
	{
		return _resultOptions;
	}

	internal void SetResultOptions(NotesMigrationOptions value)
	{
		_resultOptions = value;
	}

	internal ScheduleSettings GetScheduleOptions()
	{
		return _scheduleOptions;
	}

	internal void SetScheduleOptions(ScheduleSettings value)
	{
		_scheduleOptions = value;
	}

	internal GroupWiseConnectionSettings GetSessionState()
	{
		return _sessionState;
	}

	internal void SetSessionState(GroupWiseConnectionSettings value)
	{
		_sessionState = value;
	}

	internal MigrationSettings3 GetPlatformState()
	{
		return _platformState;
	}

	internal void SetPlatformState(MigrationSettings3 value)
	{
		_platformState = value;
	}

	internal ExchangeSettings GetThrottleOptions()
	{
		return _throttleOptions;
	}

	internal void SetThrottleOptions(ExchangeSettings value)
	{
		_throttleOptions = value;
	}

	internal ScalixSettings GetFilterOptions()
	{
		return _filterOptions;
	}

	internal void SetFilterOptions(ScalixSettings value)
	{
		_filterOptions = value;
	}

	internal GoogleExportSettings GetMappingOptions()
	{
		return _mappingOptions;
	}

	internal void SetMappingOptions(GoogleExportSettings value)
	{
		_mappingOptions = value;
	}

	internal ExchangeSettings2 GetExchangeWsSourceOptions()
	{
		return _exchangeWsSourceOptions;
	}

	internal void SetExchangeWsSourceOptions(ExchangeSettings2 value)
	{
		_exchangeWsSourceOptions = value;
	}

	internal NotesServerSettings GetRetryOptions()
	{
		return _retryOptions;
	}

	internal void SetRetryOptions(NotesServerSettings value)
	{
		_retryOptions = value;
	}

	internal ImapSettings GetDeliveryOptions()
	{
		return _deliveryOptions;
	}

	internal void SetDeliveryOptions(ImapSettings value)
	{
		_deliveryOptions = value;
	}

	internal LoggingSettings GetLoggingOptions()
	{
		return _loggingOptions;
	}

	internal void SetLoggingOptions(LoggingSettings value)
	{
		_loggingOptions = value;
	}

	internal OutlookAccountSettings GetProgressOptions()
	{
		return _progressOptions;
	}

	internal void SetProgressOptions(OutlookAccountSettings value)
	{
		_progressOptions = value;
	}

	internal YahooCredentials GetErrorOptions()
	{
		return _errorOptions;
	}

	internal void SetErrorOptions(YahooCredentials value)
	{
		_errorOptions = value;
	}

	internal MigrationRunnerSettings GetMigrationRunner()
	{
		return _migrationRunner;
	}

	internal void SetMigrationRunner(MigrationRunnerSettings value)
	{
		_migrationRunner = value;
	}

	internal ClientSettings GetClientOptions()
	{
		return _clientOptions;
	}

	internal void SetClientOptions(ClientSettings value)
	{
		_clientOptions = value;
	}

	internal ZimbraSettings GetSchedulerOptions()
	{
		return _schedulerOptions;
	}

	internal void SetSchedulerOptions(ZimbraSettings value)
	{
		_schedulerOptions = value;
	}

	internal DocumentSettings GetThreadOptions()
	{
		return _threadOptions;
	}

	internal void SetThreadOptions(DocumentSettings value)
	{
		_threadOptions = value;
	}

	internal ExchangeSettings2 GetExchangeWsImportOptions()
	{
		return _exchangeWsImportOptions;
	}

	internal void SetExchangeWsImportOptions(ExchangeSettings2 value)
	{
		_exchangeWsImportOptions = value;
	}

	internal MigrationSettings GetCredentialOptions()
	{
		return _credentialOptions;
	}

	internal void SetCredentialOptions(MigrationSettings value)
	{
		_credentialOptions = value;
	}

	internal DropboxSettings2 GetConnectionOptions()
	{
		return _connectionOptions;
	}

	internal void SetConnectionOptions(DropboxSettings2 value)
	{
		_connectionOptions = value;
	}

	internal DropboxExportSettings GetConsumerOptions()
	{
		return _consumerOptions;
	}

	internal void SetConsumerOptions(DropboxExportSettings value)
	{
		_consumerOptions = value;
	}

	internal DropboxSettings GetExportSettings()
	{
		return _exportSettings;
	}

	internal void SetExportSettings(DropboxSettings value)
	{
		_exportSettings = value;
	}

	internal DropboxOptions GetImportSettings()
	{
		return _importSettings;
	}

	internal void SetImportSettings(DropboxOptions value)
	{
		_importSettings = value;
	}

	internal BoxSettings GetCacheOptions()
	{
		return _cacheOptions;
	}

	internal void SetCacheOptions(BoxSettings value)
	{
		_cacheOptions = value;
	}

	internal DocumentSettings2 GetUserMapping()
	{
		return _userMapping;
	}

	internal void SetUserMapping(DocumentSettings2 value)
	{
		_userMapping = value;
	}

	internal OutputSettings GetOutputOptions()
	{
		return _outputOptions;
	}

	internal void SetOutputOptions(OutputSettings value)
	{
		_outputOptions = value;
	}

	internal SharePointOnPremiseSettings GetCommonOptions()
	{
		return _commonOptions;
	}

	internal void SetCommonOptions(SharePointOnPremiseSettings value)
	{
		_commonOptions = value;
	}

	internal ReportSettings GetGeneralOptions()
	{
		return _generalOptions;
	}

	internal void SetGeneralOptions(ReportSettings value)
	{
		_generalOptions = value;
	}

	internal MigrationSessionSettings GetMigrationSession()
	{
		return _migrationSession;
	}

	internal void SetMigrationSession(MigrationSessionSettings value)
	{
		_migrationSession = value;
	}

	internal MigrationSettings4 GetImportMapping()
	{
		return _importMapping;
	}

	internal void SetImportMapping(MigrationSettings4 value)
	{
		_importMapping = value;
	}

	internal MigrationPlatformExport GetMigrationPlatform()
	{
		// Reads through the session settings object. Calling this before Initialize, or after
		// SetMigrationSession(null), throws NullReferenceException.
		return GetMigrationSession().MigrationPlatform;
	}

	internal void SetMigrationPlatform(MigrationPlatformExport value)
	{
		// The platform is stored on the session object first, so the session holds the new value
		// even if the version update below throws.
		GetMigrationSession().MigrationPlatform = value;

		// do not automatically switch version during migration process
		if (!_platformInitMode && PlatformVersionHelper.IsExchangeWSExportPlatform(value))
		{
			// Only platforms that PlatformVersionHelper accepts as export platforms change the
			// source options. The request version comes from ExchangeVersionMapper for the given
			// platform, so setting the platform overwrites any version the user chose earlier.
			GetExchangeWsSourceOptions().ExchangeWsRequestVersion =
				ExchangeVersionMapper.MapFromExchangeExportPlatform(value);
		}
	}

	internal MigrationPlatformImport GetMigrationPlatformImport()
	{
		return GetMigrationSession().MigrationPlatformImport;
	}

	internal void SetMigrationPlatformImport(MigrationPlatformImport value)
	{
		// Mirrors SetMigrationPlatform for the destination side, writing to the import options
		// instead of the source options.
		GetMigrationSession().MigrationPlatformImport = value;

		// do not automatically switch version during migration process
		if (!_platformInitMode && PlatformVersionHelper.IsExchangeWSImportPlatform(value))
		{
			// For platforms the helper recognises, this overwrites the import-side request
			// version. Other platforms leave it unchanged.
			GetExchangeWsImportOptions().ExchangeWsRequestVersion =
				ExchangeVersionMapper.MapFromExchangeImportPlatform(value);
		}
	}

	/// <summary>
	/// Gets a value indicating whether more then one account is going to get migrated.
	/// </summary>
	/// <returns></returns>
	internal bool HasMultipleSources()
	{
		// Reads the flag from the object held as the import mapping. Calling this before
		// Initialize throws.
		return GetImportMapping().IsMultipleSourceAllowed;
	}

	#endregion Properties

	/// <summary>
	/// Initialize the control and setups all properties-grids and operation settings tabs
	/// </summary>
	/// <param name="autoBackupToLog"></param>
	/// <param name="nodeImages"></param>
	/// <param name="enableSaveLoadAction"></param>
	/// <param name="autoBackupToLogAct"></param>
	/// <param name="showInformationFunc"></param>
	/// <param name="cloudSettingSaved"></param>
	public void Initialize(
		bool autoBackupToLog,
		ImageList nodeImages,
		Action enableSaveLoadAction,
		Action autoBackupToLogAct,
		Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> showInformationFunc,
		Action<RecoverableItemsMigration> cloudSettingSaved)
	{
		// The image list and both callbacks are stored first. The tree selection set at the end of
		// this method fires TvBeforeSelect, which may need the message callback.
		tv_MigrationPlatformSelect.ImageList = nodeImages;
		_displayInformationMessage = showInformationFunc;
		_platformChangeCallback = autoBackupToLogAct;

		// The as-cast yields null when the hosting form is not a MigrationContext. That null is
		// then passed into every settings constructor that takes a parent.
		MigrationContext parentControl = ParentForm as MigrationContext;

		// Each call replaces every settings object. Any reference taken earlier from a getter,
		// including the grid's SelectedObject, then points at an instance this panel no longer
		// holds.
		SetSessionState(new GroupWiseConnectionSettings());
		SetPlatformState(new MigrationSettings3(autoBackupToLog));
		SetThrottleOptions(new ExchangeSettings());
		SetFilterOptions(new ScalixSettings());
		SetMappingOptions(new GoogleExportSettings());
		SetExchangeWsSourceOptions(new ExchangeSettings2());
		SetDeliveryOptions(new ImapSettings());
		SetLoggingOptions(new LoggingSettings());
		SetProgressOptions(new OutlookAccountSettings());
		SetErrorOptions(new YahooCredentials());
		// Several settings types receive autoBackupToLog and the parent form at construction,
		// while others are built with no arguments.
		SetMigrationRunner(new MigrationRunnerSettings(autoBackupToLog, parentControl));
		SetClientOptions(new ClientSettings());
		SetScheduleOptions(new ScheduleSettings());
		SetExchangeWsImportOptions(new ExchangeSettings2());
		SetCredentialOptions(new MigrationSettings());
		SetRetryOptions(new NotesServerSettings());
		SetGeneralOptions(new ReportSettings());
		SetImportMapping(new MigrationSettings4());
		// The plain Action is wrapped in a MethodInvoker because that is the delegate type this
		// constructor takes.
		SetMigrationSession(new MigrationSessionSettings(autoBackupToLog, new MethodInvoker(enableSaveLoadAction), parentControl));
		SetExportOptions(new ExportOptionsSettings(autoBackupToLog, parentControl));
		SetImportOptions(new ImportOptionsSettings(autoBackupToLog, parentControl));
		SetFolderOptions(new PstArchiveOptions(autoBackupToLog, parentControl));
		SetMailOptions(new FileSystemArchiveSettings(autoBackupToLog, parentControl));
		SetCalendarOptions(new CalendarSettings(autoBackupToLog, parentControl));
		SetContactOptions(new ContactSettings(autoBackupToLog, parentControl));
		SetTaskOptions(new MigrationOptions());
		// The callback is wrapped in a new Action<RecoverableItemsMigration>. Passing null here
		// creates a delegate around a null target, which throws ArgumentNullException.
		SetReportOptions(new MigrationSettings2(new Action<RecoverableItemsMigration>(cloudSettingSaved)));
		SetResultOptions(new NotesMigrationOptions());
		SetSchedulerOptions(new ZimbraSettings());
		SetThreadOptions(new DocumentSettings());
		SetConnectionOptions(new DropboxSettings2());
		SetConsumerOptions(new DropboxExportSettings(autoBackupToLog, parentControl));
		SetCacheOptions(new BoxSettings());
		SetUserMapping(new DocumentSettings2());
		SetCommonOptions(new SharePointOnPremiseSettings());
		SetOutputOptions(new OutputSettings());
		SetImportSettings(new DropboxOptions());
		SetExportSettings(new DropboxSettings());

		// The grid starts on the same object that the GroupWiseNode child selects.
		pgx_Settings.SelectedObject = GetSessionState();
		// Expanding before the selection below makes every child node visible, so the user never
		// has to open a group.
		tv_MigrationPlatformSelect.ExpandAll();
		// Uses the form font when there is a form, otherwise the direct parent's font. If the
		// control has neither, this line throws NullReferenceException.
		lbl_MigrationTypeLabel.Font = new Font(ParentForm != null ? ParentForm.Font : Parent.Font, FontStyle.Bold);
		// Selects the top-level source-server group. Its Tag is null, so TvBeforeSelect allows it,
		// and its Name reaches the default branch of TvAfterSelect, which hides the grid.
		tv_MigrationPlatformSelect.SelectedNode = tv_MigrationPlatformSelect.Nodes[PlatformNodeKey.SourcePlatformServerNode.ToString()];
	}

	public bool IsSettingsGridEnabled()
	{
		return pgx_Settings.Enabled;
	}

	public void SetSettingsGridEnabled(bool enabled)
	{
		// Disabling the grid blocks edits to whichever settings object is shown, without changing
		// the selection or the object itself.
		pgx_Settings.Enabled = enabled;
	}

	public void RefreshSettingsGrid()
	{
		// Repaints values that were changed outside the grid, for example after SyncAllSettings
		// loads new values into the selected object.
		pgx_Settings.Refresh();
	}

	#region Actions: Platform settings

	/// <summary>
	///
	/// </summary>
	/// <param name="treeNodeKey"></param>
	/// <param name="platformNodes"></param>
	/// <param name="nodeAction"></param>
	private void ChangeNodeSelectionState(PlatformNodeKey treeNodeKey, NodeDefinitionBase platformNodes, Action<TreeNode> nodeAction)
	{
		// A null definition means no platform matched, and then this group's children keep their
		// previous colour and Tag. Otherwise every child of the group gets a state. For example,
		// the Pst definition has no SourcePlatformServerNode entry, so every child of that group
		// is greyed and tagged false.
		if (platformNodes != null)
		{
			// The group is looked up by the enum name. The lookup works because
			// InitializeComponent gives each top-level node a PlatformNodeKey name.
			foreach (TreeNode childNode in tv_MigrationPlatformSelect.Nodes[treeNodeKey.ToString()].Nodes)
			{
				// A child is enabled only when the map has an entry for this group and that
				// entry's name equals the child's Name. So at most one child per group is enabled,
				// because designer names within a group are distinct.
				if (platformNodes.GetNodeMap().ContainsKey(treeNodeKey) &&
					childNode.Name.Equals(platformNodes.GetNodeMap()[treeNodeKey].ToString()))
				{
					childNode.ForeColor = SystemColors.ControlText;
					childNode.Tag = true;
					// The callback receives only the enabled child. SelectPlatformNodes uses it to
					// remember which node to select in each group.
					nodeAction(childNode);
				}
				else
				{
					childNode.ForeColor = Color.DarkGray;
					childNode.Tag = false;
				}
			}
		}
	}

	/// <summary>
	/// Enables the tree nodes of the selected platforms and restores the node selection.
	/// </summary>
	public void SelectPlatformNodes()
	{
		// Maps each group key to its single enabled child, so the selection can be moved to a node
		// that is still enabled.
		Dictionary<PlatformNodeKey, TreeNode> nodePositionStore = new Dictionary<PlatformNodeKey, TreeNode>();

		// Takes the first definition whose platform list contains the session's export platform.
		// With no match it is null, and the two source groups are left as they were.
		ExportNodeDefinition exportNode =
			_exportPlatformNodes.FirstOrDefault(tag => tag.GetExportPlatforms().Contains(GetMigrationPlatform()));

		ImportNodeDefinition importNode =
			_importPlatformNodes.FirstOrDefault(tag => tag.GetImportPlatforms().Contains(GetMigrationPlatformImport()));

		foreach (PlatformNodeKey mapping in new[] { PlatformNodeKey.SourcePlatformServerNode, PlatformNodeKey.SourcePlatformMigrationNode })
		{
			// The lambda captures the loop variable. In C# 5 and later a foreach variable is new
			// on each pass, so each node is stored under its own group key.
			ChangeNodeSelectionState(mapping, exportNode, nodeSelect =>
			{
				nodePositionStore[mapping] = nodeSelect;
			});
		}

		foreach (PlatformNodeKey mapping in new[] { PlatformNodeKey.DestinationPlatformServerNode, PlatformNodeKey.DestinationPlatformMigrationNode })
		{
			ChangeNodeSelectionState(mapping, importNode, nodeSelect =>
			{
				nodePositionStore[mapping] = nodeSelect;
			});
		}

		// restore node position
		if (tv_MigrationPlatformSelect.SelectedNode != null
			&& tv_MigrationPlatformSelect.SelectedNode.Parent != null
			&& Enum.TryParse(tv_MigrationPlatformSelect.SelectedNode.Parent.Name, out PlatformNodeKey location))
		{
			// This runs only when the selected node's parent name parses as a PlatformNodeKey. A
			// selected top-level node, or a child of CommonSettingsNode, keeps its selection. If
			// the parent group still has an enabled child, that child is selected.
			if (nodePositionStore.ContainsKey(location))
			{
				tv_MigrationPlatformSelect.SelectedNode = nodePositionStore[location];
			}
			else
			{
				// Example: the user sat under SourcePlatformServerNode and the export platform
				// becomes Pst. That group has no enabled child, so the store holds only the
				// PstMigrationNode entry and the selection moves there. An empty store yields a
				// null Value, which clears the selection.
				tv_MigrationPlatformSelect.SelectedNode = nodePositionStore.FirstOrDefault().Value;
			}
		}
	}

	/// <summary>
	/// Finds a node by name and selects it
	/// </summary>
	/// <param name="nodeName"></param>
	/// <param name="nodes"></param>
	/// <returns></returns>
	private bool NodeSearch(string nodeName, TreeNodeCollection nodes)
	{
		// Depth-first, in collection order, and the first node with an equal Name wins. Selecting
		// fires TvBeforeSelect, which may cancel it for a node tagged false. The method still
		// returns true in that case.
		foreach (TreeNode node in nodes)
		{
			if (node.Name.Equals(nodeName))
			{
				tv_MigrationPlatformSelect.SelectedNode = node;
				return true;
			}
			else if (node.Nodes.Count > 0)
			{
				if (NodeSearch(nodeName, node.Nodes))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	///
	/// </summary>
	public void SelectNodeByName(string platformName)
	{
		// The result is ignored, so a name that matches no node leaves the current selection
		// unchanged.
		NodeSearch(platformName, tv_MigrationPlatformSelect.Nodes);
	}
	#endregion Actions: Platform settings

	#region Action: Property Grid

	/// <summary>
	/// Copies all settings objects to (true) or from (false) the configuration data.
	/// </summary>
	/// <param name="multipleSourceAllowed"></param>
	public void SyncAllSettings(bool multipleSourceAllowed)
	{
		// The flag is passed unchanged as the direction argument of CopyConfigurationProperties.
		// True writes the settings objects into ConfigurationProvider.Data, and false loads them
		// from it.
		_platformInitMode = true;

		// Objects are copied one after another. If any copy throws, the rest are skipped and
		// _platformInitMode stays true, which stops the platform setters from updating request
		// versions afterwards.
		CopyConfigurationProperties(GetPlatformState(), multipleSourceAllowed);
		CopyConfigurationProperties(GetTaskOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetRetryOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetResultOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetExchangeWsImportOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetCredentialOptions(), multipleSourceAllowed);
		// The source Exchange WS options and the import options share the type ExchangeSettings2.
		// An "Export" suffix sends the source object to its own set of Configuration properties. For
		// example, a property Foo maps to Configuration.Foo for the import options and to
		// Configuration.FooExport for the source options.
		CopyConfigurationProperties(GetExchangeWsSourceOptions(), multipleSourceAllowed, "Export");
		CopyConfigurationProperties(GetReportOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetMappingOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetContactOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetSessionState(), multipleSourceAllowed);
		CopyConfigurationProperties(GetExportOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetThrottleOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetImportOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetFolderOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetMailOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetFilterOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetCalendarOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetScheduleOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetSchedulerOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetThreadOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetDeliveryOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetClientOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetLoggingOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetProgressOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetErrorOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetMigrationRunner(), multipleSourceAllowed);
		// An "Export" suffix is used, so every public property of this type must exist on Configuration
		// under its name followed by "Export".
		CopyConfigurationProperties(GetConnectionOptions(), multipleSourceAllowed, "Export");
		CopyConfigurationProperties(GetConsumerOptions(), multipleSourceAllowed);
		// Suffix "Export": every property here is looked up on Configuration as its name plus "Export".
		CopyConfigurationProperties(GetCacheOptions(), multipleSourceAllowed, "Export");
		CopyConfigurationProperties(GetUserMapping(), multipleSourceAllowed);
		// Suffix "Export": every property here is looked up on Configuration as its name plus "Export".
		CopyConfigurationProperties(GetOutputOptions(), multipleSourceAllowed, "Export");
		CopyConfigurationProperties(GetCommonOptions(), multipleSourceAllowed);
		CopyConfigurationProperties(GetImportSettings(), multipleSourceAllowed);
		CopyConfigurationProperties(GetExportSettings(), multipleSourceAllowed);
		// Before Initialize these getters return null, and the first GetType call inside
		// CopyConfigurationProperties then throws NullReferenceException.
		CopyConfigurationProperties(GetMigrationSession(), multipleSourceAllowed);
		CopyConfigurationProperties(GetImportMapping(), multipleSourceAllowed);
		CopyConfigurationProperties(GetGeneralOptions(), multipleSourceAllowed);

		_platformInitMode = false;
	}

	/// <summary>
	/// An empty suffix means each settings property must have a property of exactly the same name
	/// on Configuration.
	/// </summary>
	public void CopyConfigurationProperties(object controlSettings, bool TargetControl)
	{
		CopyConfigurationProperties(controlSettings, TargetControl, string.Empty);
	}

	/// <summary>
	/// Copies the given settings object's values to or from the configuration data
	/// </summary>
	/// <param name="targetProfile"></param>
	/// <param name="tgtControl"></param>
	/// <param name="append"></param>
	public void CopyConfigurationProperties(object targetProfile, bool tgtControl, string append)
	{
		// The runtime type is used, so properties declared by a subclass of the declared settings
		// type must also exist on Configuration.
		Type type = targetProfile.GetType();

		// Rebuilt on every call from all public Configuration properties, keyed by name.
		// ToDictionary throws if two of those properties share a name.
		Dictionary<string, PropertyInfo> reflectionProperties =
			typeof(Configuration).GetProperties().ToDictionary(prop => prop.Name);

		// Every public property of the settings object takes part, including inherited ones. Any
		// property missing from Configuration stops the loop with an exception, and properties
		// already copied stay copied.
		foreach (PropertyInfo lowerProperty in type.GetProperties())
		{
			string restoreKey = lowerProperty.Name + append;

			// The check runs before any value is read, so a missing name never produces a partial
			// copy of that one property.
			if (!reflectionProperties.ContainsKey(restoreKey))
			{
				throw new Exception($"unable to load {restoreKey}");
			}

			try
			{
				// When saving, the Configuration property needs a setter. When loading, the
				// settings property needs one. Otherwise SetValue throws, and the catch below
				// reports it.
				if (tgtControl)
				{
					reflectionProperties[restoreKey].SetValue(
						ConfigurationProvider.Data,
						lowerProperty.GetValue(targetProfile, null), null);
				}
				else
				{
					lowerProperty.SetValue(targetProfile,
						reflectionProperties[restoreKey].GetValue(
							ConfigurationProvider.Data, null), null);
				}
			}
			catch (Exception ex)
			{
				// The rethrow keeps only the message text and the key. The original exception type
				// and stack trace are not carried over.
				throw new Exception($"error restoring value of {restoreKey}: {ex.Message}");
			}
		}
	}
	#endregion

	#region Event: TreeView events

	/// <summary>
	/// Prevents selecting a node that is marked as not configurable for the current platforms.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void TvBeforeSelect(object sender, TreeViewCancelEventArgs e)
	{
		// Nodes that ChangeNodeSelectionState never touched, such as the top-level groups and the
		// common settings children, have a null Tag and can always be selected.
		object result = e.Node.Tag;

		// if tag is avaliable and = false (it cant select further details)
		if (result != null && !(bool)result)
		{
			// Shown through the callback from Initialize. If Initialize has not run, this call
			// throws NullReferenceException instead of showing a message.
			_displayInformationMessage(
				$"No further configuration is required for '{e.Node.Text}'", MessageBoxButtons.OK,
				MessageBoxIcon.Information);

			// Cancelling keeps the previous node selected, so the grid keeps showing its object.
			e.Cancel = true;
		}
	}

	/// <summary>
	/// Selects the correct settings object for a given tree node.
	/// </summary>
	/// <param name="controlname"></param>
	private void TvAfterSelect(string controlname)
	{
		// The grid is made visible before the switch, so only the default branch ends with it
		// hidden.
		pgx_Settings.Visible = true;

		switch (controlname)
		{
			// The case labels use nameof on the same enum members that InitializeComponent assigns
			// to node Names, so renaming a member changes both places together.
			case nameof(PlatformNodeType.GroupWiseNode):
				pgx_Settings.SelectedObject = GetSessionState();
				break;

			case nameof(PlatformNodeType.NotesNode):
				pgx_Settings.SelectedObject = GetRetryOptions();
				break;

			case nameof(PlatformNodeType.ExchangeNode):
				pgx_Settings.SelectedObject = GetThrottleOptions();
				break;

			case nameof(PlatformNodeType.ExchangeWSExportNode):
				pgx_Settings.SelectedObject = GetExchangeWsSourceOptions();
				break;

			case nameof(PlatformNodeType.ScalixNode):
				pgx_Settings.SelectedObject = GetFilterOptions();
				break;

			case nameof(PlatformNodeType.GoogleExportNode):
				pgx_Settings.SelectedObject = GetMappingOptions();
				break;

			case nameof(PlatformNodeType.ImapExportNode):
				pgx_Settings.SelectedObject = GetDeliveryOptions();
				break;

			case nameof(PlatformNodeType.ConsumerGmailNode):
				pgx_Settings.SelectedObject = GetLoggingOptions();
				break;

			case nameof(PlatformNodeType.ConsumerOutlookNode):
				pgx_Settings.SelectedObject = GetProgressOptions();
				break;

			case nameof(PlatformNodeType.ConsumerYahooNode):
				pgx_Settings.SelectedObject = GetErrorOptions();
				break;

			// Shows the same instance as GoogleExportNode, so edits made under either node appear
			// under both.
			case nameof(PlatformNodeType.GoogleVaultExportNode):
				pgx_Settings.SelectedObject = GetMappingOptions();
				break;

			case nameof(PlatformNodeType.ZimbraNode):
				pgx_Settings.SelectedObject = GetScheduleOptions();
				break;

			case nameof(PlatformNodeType.DropboxExportNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetConnectionOptions();
				break;

			case nameof(PlatformNodeType.BoxExportNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetCacheOptions();
				break;

			case nameof(PlatformNodeType.SharePointOnPremiseExportNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetOutputOptions();
				break;

			case nameof(PlatformNodeType.GoogleNode):
				// GoogleNode and GoogleVaultNode both show the object held as the platform state,
				// so they share one set of values.
				pgx_Settings.SelectedObject = GetPlatformState();
				break;

			case nameof(PlatformNodeType.GoogleVaultNode):
				pgx_Settings.SelectedObject = GetPlatformState();
				break;

			case nameof(PlatformNodeType.ExchangeWsNode):
				pgx_Settings.SelectedObject = GetExchangeWsImportOptions();
				break;

			case nameof(PlatformNodeType.DropboxNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetExportSettings();
				break;

			// These three labels are plain strings. They must match the names InitializeComponent
			// gives the common settings children by hand, because no enum links them.
			case "CommonSettingsNode1":
				pgx_Settings.SelectedObject = GetMigrationSession();
				break;

			case "CommonSettingsNode2":
				pgx_Settings.SelectedObject = GetImportMapping();
				break;

			case "CommonSettingsNode3":
				pgx_Settings.SelectedObject = GetGeneralOptions();
				break;

			case nameof(PlatformNodeType.GroupWiseMigrationNode):
				pgx_Settings.SelectedObject = GetExportOptions();
				break;

			case nameof(PlatformNodeType.NotesMigrationNode):
				pgx_Settings.SelectedObject = GetResultOptions();
				break;

			case nameof(PlatformNodeType.ExchangeMigrationNode):
				pgx_Settings.SelectedObject = GetImportOptions();
				break;

			case nameof(PlatformNodeType.ExchangeWsExportMigrationNode):
				pgx_Settings.SelectedObject = GetReportOptions();
				break;

			case nameof(PlatformNodeType.ScalixMigrationNode):
				pgx_Settings.SelectedObject = GetCalendarOptions();
				break;

			case nameof(PlatformNodeType.GoogleMigrationExportNode):
				pgx_Settings.SelectedObject = GetContactOptions();
				break;

			case nameof(PlatformNodeType.ImapMigrationExportNode):
				pgx_Settings.SelectedObject = GetClientOptions();
				break;

			case nameof(PlatformNodeType.ZimbraMigrationNode):
				pgx_Settings.SelectedObject = GetSchedulerOptions();
				break;

			case nameof(PlatformNodeType.PstMigrationNode):
				pgx_Settings.SelectedObject = GetFolderOptions();
				break;

			case nameof(PlatformNodeType.FileSystemMigrationNode):
				pgx_Settings.SelectedObject = GetThreadOptions();
				break;

			case nameof(PlatformNodeType.MailArchiveMigrationNode):
				pgx_Settings.SelectedObject = GetMailOptions();
				break;

			case nameof(PlatformNodeType.DropboxExportMigrationNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetConsumerOptions();
				break;

			case nameof(PlatformNodeType.BoxExportMigrationNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetUserMapping();
				break;

			case nameof(PlatformNodeType.SharePointOnPremiseExportMigrationNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetCommonOptions();
				break;

			case nameof(PlatformNodeType.GoogleVaultMigrationExportNode):
				pgx_Settings.SelectedObject = GetMigrationRunner();
				break;

			case nameof(PlatformNodeType.GoogleImportMigrationNode):
				pgx_Settings.SelectedObject = GetTaskOptions();
				break;

			case nameof(PlatformNodeType.ExchangeWsImportMigrationNode):
				pgx_Settings.SelectedObject = GetCredentialOptions();
				break;

			case nameof(PlatformNodeType.DropboxImportMigrationNode):
				pgx_Settings.Visible = true;
				pgx_Settings.SelectedObject = GetImportSettings();
				break;

			// hides the settings grid; nothing is selected
			case nameof(PlatformNodeKey.DestinationPlatformMigrationNode):
			case nameof(PlatformNodeKey.SourcePlatformMigrationNode):
			// Default also catches every remaining node name, including SourcePlatformServerNode,
			// DestinationPlatformServerNode and CommonSettingsNode.
			default:
				pgx_Settings.Visible = false;
				break;
		}
	}

	/// <summary>
	/// Checks wether a user has changed the value or not
	/// </summary>
	/// <param name="s"></param>
	/// <param name="e"></param>
	private void PropertyGridSettingsPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
	{
		// This fires after the grid has already written the new value into the settings object, so
		// the callback sees the updated state.
		object oldValue = e.OldValue;
		object newValue = e.ChangedItem.Value;

		if (oldValue != newValue)
		{
			// settings have changed!
			_platformChangeCallback();
		}
	}

	#endregion Event: TreeView events

	#region Platform nodes

	/// <summary>
	/// Builds the definitions in list order. Each definition names, for each group key, the one
	/// child that a set of platforms enables. A platform whose definition lacks a key greys out
	/// that whole group. For example, ConsumerGmail has only a server entry, so all source
	/// migration children are greyed.
	/// </summary>
	private void ConfigurePlatformsSelection()
	{
		ExportNodeDefinition exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.GoogleExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.GoogleMigrationExportNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.GoogleAppsMigration });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ScalixNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.ScalixMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Scalix });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ScalixNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.ScalixMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Scalix });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ConsumerGmailNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.ConsumerGmail });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ConsumerOutlookNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.ConsumerOutlook });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ConsumerYahooNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.ConsumerYahoo });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.GoogleVaultExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.GoogleVaultMigrationExportNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.GoogleVault });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.FileSystemNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.FileSystemMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.FileSystem });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.NotesNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.NotesMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.LotusNotes });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.GroupWiseNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.GroupWiseMigrationNode }
		});
		// One definition covers several GroupWise versions. Any of them enables the same two child
		// nodes.
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport>
		{
			MigrationPlatformExport.GroupWise65,
			MigrationPlatformExport.GroupWise70,
			MigrationPlatformExport.GroupWise80,
			MigrationPlatformExport.GroupWise80,
			MigrationPlatformExport.GroupWise2014
		});
		_exportPlatformNodes.Add(exportNode);

		// Pst and MailArchive define only a migration node, so under SourcePlatformServerNode no
		// child is enabled for them.
		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.PstMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Pst });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.MailArchiveMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.MailArchive });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ExchangeWSExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.ExchangeWsExportMigrationNode }
		});
		// These are the platforms that can move the selection to the ExchangeWSExportNode
		// children. SetMigrationPlatform separately decides, through PlatformVersionHelper,
		// whether to update the request version.
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport>
		{
			MigrationPlatformExport.Exchange2007,
			MigrationPlatformExport.Exchange2007,
			MigrationPlatformExport.Exchange2010,
			MigrationPlatformExport.Exchange2010,
			MigrationPlatformExport.Exchange2010,
			MigrationPlatformExport.Exchange2013,
			MigrationPlatformExport.Exchange2016,
			MigrationPlatformExport.Exchange2019
		});
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ImapExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.ImapMigrationExportNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Imap });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.ZimbraNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.ZimbraMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Zimbra });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.DropboxExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.DropboxExportMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Dropbox });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.BoxExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.BoxExportMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport> { MigrationPlatformExport.Box });
		_exportPlatformNodes.Add(exportNode);

		exportNode = new ExportNodeDefinition();
		exportNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.SourcePlatformServerNode, PlatformNodeType.SharePointOnPremiseExportNode },
			{ PlatformNodeKey.SourcePlatformMigrationNode, PlatformNodeType.SharePointOnPremiseExportMigrationNode }
		});
		exportNode.SetExportPlatforms(new List<MigrationPlatformExport>
		{
			MigrationPlatformExport.SharePoint2013,
			MigrationPlatformExport.SharePoint2016,
			MigrationPlatformExport.SharePoint2016,
			MigrationPlatformExport.SharePoint2016
		});
		_exportPlatformNodes.Add(exportNode);

		// Import definitions use the destination group keys. SelectPlatformNodes matches them
		// against the session's import platform in the same first-match way.
		ImportNodeDefinition importNode = new ImportNodeDefinition();
		importNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.DestinationPlatformServerNode, PlatformNodeType.GoogleNode },
			{ PlatformNodeKey.DestinationPlatformMigrationNode, PlatformNodeType.GoogleImportMigrationNode }
		});
		importNode.SetImportPlatforms(new List<MigrationPlatformImport> { MigrationPlatformImport.GoogleApps });
		_importPlatformNodes.Add(importNode);

		importNode = new ImportNodeDefinition();
		// GoogleVault has only a server entry, so every child of the destination migration group
		// is greyed for it.
		importNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.DestinationPlatformServerNode, PlatformNodeType.GoogleVaultNode }
		});
		importNode.SetImportPlatforms(new List<MigrationPlatformImport> { MigrationPlatformImport.GoogleVault });
		_importPlatformNodes.Add(importNode);

		importNode = new ImportNodeDefinition();
		importNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.DestinationPlatformServerNode, PlatformNodeType.ExchangeWsNode },
			{ PlatformNodeKey.DestinationPlatformMigrationNode, PlatformNodeType.ExchangeWsImportMigrationNode }
		});
		importNode.SetImportPlatforms(new List<MigrationPlatformImport>
		{
			MigrationPlatformImport.Exchange2007,
			MigrationPlatformImport.Exchange2007,
			MigrationPlatformImport.Exchange2010,
			MigrationPlatformImport.Exchange2010,
			MigrationPlatformImport.Exchange2010,
			MigrationPlatformImport.Exchange2013,
			MigrationPlatformImport.Exchange2019
		});
		_importPlatformNodes.Add(importNode);

		importNode = new ImportNodeDefinition();
		importNode.SetNodeMap(new Dictionary<PlatformNodeKey, PlatformNodeType>
		{
			{ PlatformNodeKey.DestinationPlatformServerNode, PlatformNodeType.DropboxNode },
			{ PlatformNodeKey.DestinationPlatformMigrationNode, PlatformNodeType.DropboxImportMigrationNode }
		});
		importNode.SetImportPlatforms(new List<MigrationPlatformImport> { MigrationPlatformImport.Dropbox });
		_importPlatformNodes.Add(importNode);
	}

	#endregion Platform nodes

	#region Designer

	protected override void Dispose(bool disposing)
	{
		// Only the components container is disposed here. Child controls added to Controls are
		// disposed by the base UserControl.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds five top-level groups and wires the tree and grid events. Group nodes are named after
	/// PlatformNodeKey members, and children are named after PlatformNodeType members or the
	/// literal CommonSettingsNode strings. The same Text, such as "Platform 6", appears under
	/// several groups, which is why all lookups go by Name.
	/// </summary>
	private void InitializeComponent()
	{
		TreeNode treeNode1 = new TreeNode("Platform 1");
		TreeNode treeNode2 = new TreeNode("Platform 2");
		TreeNode treeNode3 = new TreeNode("Platform 3");
		TreeNode treeNode4 = new TreeNode("Platform 4");
		TreeNode treeNode5 = new TreeNode("Platform 5");
		TreeNode treeNode6 = new TreeNode("Platform 6");
		TreeNode treeNode7 = new TreeNode("Platform 7");
		TreeNode treeNode8 = new TreeNode("Platform 8");
		TreeNode treeNode9 = new TreeNode("Platform 9");
		TreeNode treeNode10 = new TreeNode("Platform 10");
		TreeNode treeNode11 = new TreeNode("Platform 11");
		TreeNode treeNode12 = new TreeNode("Platform 12");
		TreeNode treeNode13 = new TreeNode("Platform 13");
		TreeNode treeNode14 = new TreeNode("Platform 14");
		TreeNode treeNode15 = new TreeNode("Platform 15");
		TreeNode treeNode16 = new TreeNode("Source server", new TreeNode[] {
			treeNode1, treeNode2, treeNode3, treeNode4, treeNode5, treeNode6, treeNode7, treeNode8,
			treeNode9, treeNode10, treeNode11, treeNode12, treeNode13, treeNode14, treeNode15 });
		TreeNode treeNode17 = new TreeNode("Platform 6");
		TreeNode treeNode18 = new TreeNode("Platform 11");
		TreeNode treeNode19 = new TreeNode("Platform 4");
		TreeNode treeNode20 = new TreeNode("Platform 13");
		TreeNode treeNode21 = new TreeNode("Destination server", new TreeNode[] {
			treeNode17, treeNode18, treeNode19, treeNode20 });
		TreeNode treeNode22 = new TreeNode("Setting 1");
		TreeNode treeNode23 = new TreeNode("Setting 2");
		TreeNode treeNode24 = new TreeNode("Setting 3");
		TreeNode treeNode25 = new TreeNode("Common settings", new TreeNode[] {
			treeNode22, treeNode23, treeNode24 });
		TreeNode treeNode26 = new TreeNode("Platform 1");
		TreeNode treeNode27 = new TreeNode("Platform 2");
		TreeNode treeNode28 = new TreeNode("Platform 3");
		TreeNode treeNode29 = new TreeNode("Platform 4");
		TreeNode treeNode30 = new TreeNode("Platform 5");
		TreeNode treeNode31 = new TreeNode("Platform 6");
		TreeNode treeNode32 = new TreeNode("Platform 7");
		TreeNode treeNode33 = new TreeNode("Platform 12");
		TreeNode treeNode34 = new TreeNode("Platform 16");
		TreeNode treeNode35 = new TreeNode("Platform 17");
		TreeNode treeNode36 = new TreeNode("Platform 18");
		TreeNode treeNode37 = new TreeNode("Platform 13");
		TreeNode treeNode38 = new TreeNode("Platform 14");
		TreeNode treeNode39 = new TreeNode("Platform 15");
		TreeNode treeNode40 = new TreeNode("Platform 11");
		TreeNode treeNode41 = new TreeNode("Source migration", new TreeNode[] {
			treeNode26, treeNode27, treeNode28, treeNode29, treeNode30, treeNode31, treeNode32, treeNode33,
			treeNode34, treeNode35, treeNode36, treeNode37, treeNode38, treeNode39, treeNode40 });
		TreeNode treeNode42 = new TreeNode("Platform 6");
		TreeNode treeNode43 = new TreeNode("Platform 4");
		TreeNode treeNode44 = new TreeNode("Platform 13");
		TreeNode treeNode45 = new TreeNode("Destination migration", new TreeNode[] {
			treeNode42, treeNode43, treeNode44 });
		splitContainer = new SplitContainer();
		tv_MigrationPlatformSelect = new TreeView();
		pgx_Settings = new PropertyGridEx();
		lbl_MigrationTypeLabel = new Label();
		((ISupportInitialize)splitContainer).BeginInit();
		splitContainer.Panel1.SuspendLayout();
		splitContainer.Panel2.SuspendLayout();
		splitContainer.SuspendLayout();
		SuspendLayout();
		//
		// splitContainer
		//
		splitContainer.Dock = DockStyle.Fill;
		splitContainer.Location = new Point(0, 0);
		splitContainer.Name = "splitContainer";
		splitContainer.Panel1.BackColor = Color.White;
		splitContainer.Panel1.Controls.Add(tv_MigrationPlatformSelect);
		splitContainer.Panel2.BackColor = Color.White;
		splitContainer.Panel2.Controls.Add(pgx_Settings);
		splitContainer.Panel2.Controls.Add(lbl_MigrationTypeLabel);
		splitContainer.Size = new Size(1207, 736);
		splitContainer.SplitterDistance = 323;
		splitContainer.TabIndex = 3;
		//
		// tv_MigrationPlatformSelect
		//
		tv_MigrationPlatformSelect.BorderStyle = BorderStyle.None;
		tv_MigrationPlatformSelect.Dock = DockStyle.Fill;
		tv_MigrationPlatformSelect.HideSelection = false;
		tv_MigrationPlatformSelect.ImageKey = "default";
		tv_MigrationPlatformSelect.Location = new Point(0, 0);
		tv_MigrationPlatformSelect.Name = "tv_MigrationPlatformSelect";
		treeNode1.Name = nameof(PlatformNodeType.GroupWiseNode);
		treeNode1.Text = "Platform 1";
		treeNode2.Name = nameof(PlatformNodeType.NotesNode);
		treeNode2.Text = "Platform 2";
		treeNode3.Name = nameof(PlatformNodeType.ExchangeNode);
		treeNode3.Text = "Platform 3";
		treeNode4.Name = nameof(PlatformNodeType.ExchangeWSExportNode);
		treeNode4.Text = "Platform 4";
		treeNode5.Name = nameof(PlatformNodeType.ScalixNode);
		treeNode5.Text = "Platform 5";
		treeNode6.Name = nameof(PlatformNodeType.GoogleExportNode);
		treeNode6.Text = "Platform 6";
		treeNode7.Name = nameof(PlatformNodeType.ImapExportNode);
		treeNode7.Text = "Platform 7";
		treeNode8.Name = nameof(PlatformNodeType.ConsumerGmailNode);
		treeNode8.Text = "Platform 8";
		treeNode9.Name = nameof(PlatformNodeType.ConsumerOutlookNode);
		treeNode9.Text = "Platform 9";
		treeNode10.Name = nameof(PlatformNodeType.ConsumerYahooNode);
		treeNode10.Text = "Platform 10";
		treeNode11.Name = nameof(PlatformNodeType.GoogleVaultExportNode);
		treeNode11.Text = "Platform 11";
		treeNode12.Name = nameof(PlatformNodeType.ZimbraNode);
		treeNode12.Text = "Platform 12";
		treeNode13.Name = nameof(PlatformNodeType.DropboxExportNode);
		treeNode13.Text = "Platform 13";
		treeNode14.Name = nameof(PlatformNodeType.BoxExportNode);
		treeNode14.Text = "Platform 14";
		treeNode15.Name = nameof(PlatformNodeType.SharePointOnPremiseExportNode);
		treeNode15.Text = "Platform 15";
		treeNode16.Name = nameof(PlatformNodeKey.SourcePlatformServerNode);
		treeNode16.Text = "Source server";
		treeNode17.Name = nameof(PlatformNodeType.GoogleNode);
		treeNode17.Text = "Platform 6";
		treeNode18.Name = nameof(PlatformNodeType.GoogleVaultNode);
		treeNode18.Text = "Platform 11";
		treeNode19.Name = nameof(PlatformNodeType.ExchangeWsNode);
		treeNode19.Text = "Platform 4";
		treeNode20.Name = nameof(PlatformNodeType.DropboxNode);
		treeNode20.Text = "Platform 13";
		treeNode21.Name = nameof(PlatformNodeKey.DestinationPlatformServerNode);
		treeNode21.Text = "Destination server";
		treeNode22.Name = "CommonSettingsNode1";
		treeNode22.Text = "Setting 1";
		treeNode23.Name = "CommonSettingsNode2";
		treeNode23.Text = "Setting 2";
		treeNode24.Name = "CommonSettingsNode3";
		treeNode24.Text = "Setting 3";
		treeNode25.Name = "CommonSettingsNode";
		treeNode25.Text = "Common settings";
		treeNode26.Name = nameof(PlatformNodeType.GroupWiseMigrationNode);
		treeNode26.Text = "Platform 1";
		treeNode27.Name = nameof(PlatformNodeType.NotesMigrationNode);
		treeNode27.Text = "Platform 2";
		treeNode28.Name = nameof(PlatformNodeType.ExchangeMigrationNode);
		treeNode28.Text = "Platform 3";
		treeNode29.Name = nameof(PlatformNodeType.ExchangeWsExportMigrationNode);
		treeNode29.Text = "Platform 4";
		treeNode30.Name = nameof(PlatformNodeType.ScalixMigrationNode);
		treeNode30.Text = "Platform 5";
		treeNode31.Name = nameof(PlatformNodeType.GoogleMigrationExportNode);
		treeNode31.Text = "Platform 6";
		treeNode32.Name = nameof(PlatformNodeType.ImapMigrationExportNode);
		treeNode32.Text = "Platform 7";
		treeNode33.Name = nameof(PlatformNodeType.ZimbraMigrationNode);
		treeNode33.Text = "Platform 12";
		treeNode34.Name = nameof(PlatformNodeType.PstMigrationNode);
		treeNode34.Text = "Platform 16";
		treeNode35.Name = nameof(PlatformNodeType.FileSystemMigrationNode);
		treeNode35.Text = "Platform 17";
		treeNode36.Name = nameof(PlatformNodeType.MailArchiveMigrationNode);
		treeNode36.Text = "Platform 18";
		treeNode37.Name = nameof(PlatformNodeType.DropboxExportMigrationNode);
		treeNode37.Text = "Platform 13";
		treeNode38.Name = nameof(PlatformNodeType.BoxExportMigrationNode);
		treeNode38.Text = "Platform 14";
		treeNode39.Name = nameof(PlatformNodeType.SharePointOnPremiseExportMigrationNode);
		treeNode39.Text = "Platform 15";
		treeNode40.Name = nameof(PlatformNodeType.GoogleVaultMigrationExportNode);
		treeNode40.Text = "Platform 11";
		treeNode41.Name = nameof(PlatformNodeKey.SourcePlatformMigrationNode);
		treeNode41.Text = "Source migration";
		treeNode42.Name = nameof(PlatformNodeType.GoogleImportMigrationNode);
		treeNode42.Text = "Platform 6";
		treeNode43.Name = nameof(PlatformNodeType.ExchangeWsImportMigrationNode);
		treeNode43.Text = "Platform 4";
		treeNode44.Name = nameof(PlatformNodeType.DropboxImportMigrationNode);
		treeNode44.Text = "Platform 13";
		treeNode45.Name = nameof(PlatformNodeKey.DestinationPlatformMigrationNode);
		treeNode45.Text = "Destination migration";
		tv_MigrationPlatformSelect.Nodes.AddRange(new TreeNode[] {
			treeNode16, treeNode21, treeNode25, treeNode41, treeNode45 });
		tv_MigrationPlatformSelect.PathSeparator = "\\";
		tv_MigrationPlatformSelect.SelectedImageKey = "selected";
		tv_MigrationPlatformSelect.ShowLines = false;
		tv_MigrationPlatformSelect.ShowPlusMinus = false;
		tv_MigrationPlatformSelect.Size = new Size(323, 736);
		tv_MigrationPlatformSelect.TabIndex = 0;
		tv_MigrationPlatformSelect.BeforeSelect += new TreeViewCancelEventHandler(TvBeforeSelect);
		tv_MigrationPlatformSelect.AfterSelect += (sender, e) => TvAfterSelect(e.Node.Name);
		//
		// pgx_Settings
		//
		pgx_Settings.CategoryForeColor = SystemColors.InactiveCaptionText;
		pgx_Settings.Dock = DockStyle.Fill;
		pgx_Settings.Location = new Point(0, 0);
		pgx_Settings.Name = "pgx_Settings";
		pgx_Settings.PropertySort = PropertySort.Categorized;
		pgx_Settings.Size = new Size(880, 736);
		pgx_Settings.TabIndex = 6;
		pgx_Settings.PropertyValueChanged += new PropertyValueChangedEventHandler(PropertyGridSettingsPropertyValueChanged);
		//
		// lbl_MigrationTypeLabel
		//
		lbl_MigrationTypeLabel.AutoSize = true;
		lbl_MigrationTypeLabel.Location = new Point(21, 18);
		lbl_MigrationTypeLabel.Name = "lbl_MigrationTypeLabel";
		lbl_MigrationTypeLabel.Size = new Size(229, 13);
		lbl_MigrationTypeLabel.TabIndex = 7;
		lbl_MigrationTypeLabel.Text = "Migration type";
		//
		// MigrationSettingsPanel
		//
		AutoScaleMode = AutoScaleMode.None;
		Controls.Add(splitContainer);
		Name = "MigrationSettingsPanel";
		Size = new Size(1207, 736);
		splitContainer.Panel1.ResumeLayout(false);
		splitContainer.Panel2.ResumeLayout(false);
		splitContainer.Panel2.PerformLayout();
		((ISupportInitialize)splitContainer).EndInit();
		splitContainer.ResumeLayout(false);
		ResumeLayout(false);
	}

	#endregion Designer

	#region Nested types

	/// <summary>
	/// Holds, for each group key, the one child node type that a platform definition enables. The
	/// map stays null until SetNodeMap is called, and ChangeNodeSelectionState would throw on a
	/// definition without one.
	/// </summary>
	internal abstract class NodeDefinitionBase
	{
		private Dictionary<PlatformNodeKey, PlatformNodeType> _nodeMap;

		protected NodeDefinitionBase()
		{
		}

		public Dictionary<PlatformNodeKey, PlatformNodeType> GetNodeMap()
		{
			return _nodeMap;
		}

		public void SetNodeMap(Dictionary<PlatformNodeKey, PlatformNodeType> nodeMap)
		{
			_nodeMap = nodeMap;
		}
	}

	/// <summary>
	/// Adds the list of export platforms that select this definition in SelectPlatformNodes. A
	/// platform is matched with List.Contains.
	/// </summary>
	internal sealed class ExportNodeDefinition : NodeDefinitionBase
	{
		private List<MigrationPlatformExport> _exportPlatforms;

		public List<MigrationPlatformExport> GetExportPlatforms()
		{
			return _exportPlatforms;
		}

		public void SetExportPlatforms(List<MigrationPlatformExport> exportPlatforms)
		{
			_exportPlatforms = exportPlatforms;
		}
	}

	/// <summary>
	/// Import-side counterpart, matched against the session's import platform.
	/// </summary>
	internal sealed class ImportNodeDefinition : NodeDefinitionBase
	{
		private List<MigrationPlatformImport> _importPlatforms;

		public List<MigrationPlatformImport> GetImportPlatforms()
		{
			return _importPlatforms;
		}

		public void SetImportPlatforms(List<MigrationPlatformImport> importPlatforms)
		{
			_importPlatforms = importPlatforms;
		}
	}

	/// <summary>
	/// Member names equal the Names of the top-level tree nodes. Nodes[key.ToString()] and
	/// Enum.TryParse on a parent's Name depend on that match.
	/// </summary>
	internal enum PlatformNodeKey
	{
		SourcePlatformServerNode = 0,
		SourcePlatformMigrationNode = 1,
		DestinationPlatformServerNode = 2,
		DestinationPlatformMigrationNode = 3,
	}

	/// <summary>
	/// Only member names take part in tree matching: ChangeNodeSelectionState compares ToString()
	/// of a member with a child's Name, and TvAfterSelect switches on nameof.
	/// </summary>
	internal enum PlatformNodeType
	{
		GoogleExportNode = 0,
		GoogleMigrationExportNode = 1,
		ScalixNode = 2,
		ScalixMigrationNode = 3,
		ZimbraNode = 4,
		ZimbraMigrationNode = 5,
		ZimbraExportNode = 6,
		FileSystemNode = 7,
		FileSystemMigrationNode = 8,
		NotesNode = 9,
		NotesMigrationNode = 10,
		GroupWiseNode = 11,
		GroupWiseMigrationNode = 12,
		ExchangeNode = 13,
		ExchangeMigrationNode = 14,
		PstMigrationNode = 15,
		MailArchiveMigrationNode = 16,
		ExchangeWSExportNode = 17,
		ExchangeWsExportMigrationNode = 18,
		ImapExportNode = 19,
		ImapMigrationExportNode = 20,
		DropboxExportNode = 21,
		DropboxExportMigrationNode = 22,
		BoxExportNode = 23,
		BoxExportMigrationNode = 24,
		GoogleNode = 25,
		GoogleImportMigrationNode = 26,
		GoogleVaultNode = 27,
		ExchangeWsNode = 28,
		ExchangeWsImportMigrationNode = 29,
		OutputSettings = 30,
		CommonSettings = 31,
		GeneralSettings = 32,
		SharePointOnPremiseExportNode = 33,
		SharePointOnPremiseExportMigrationNode = 34,
		ConsumerGmailNode = 35,
		ConsumerOutlookNode = 36,
		ConsumerYahooNode = 37,
		GoogleVaultExportNode = 38,
		GoogleVaultMigrationExportNode = 39,
		DropboxNode = 40,
		DropboxImportMigrationNode = 41,
	}

	#endregion Nested types
}

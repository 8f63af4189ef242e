/*
 * Holds two option sets and one list cell renderer. ExchangeSettings and DocumentSettings are
 * plain property bags. Their DisplayName, Category, Description and DefaultValue attributes let a
 * property grid group, label and edit them. Most setters store the value as given; a few trim or
 * validate it first. UserCheckStateRenderer draws a check box in an ObjectListView cell only when
 * the row's UserConfiguration has both of its types in the lists given to the constructor. Other
 * rows get only the cell background.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using BrightIdeasSoftware;
using mireza.Common.UI;
using mireza.Migration.Core;
using System.Resources;
using System.Runtime.ExceptionServices;
using Pri.LongPath;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System.ServiceModel.Description;
using System.ServiceModel;
using AuthenticationMethod = System.Management.Automation.Runspaces.AuthenticationMechanism; // the Exchange PowerShell session's authentication

/// <summary>
/// Connection options for the Exchange server and Active Directory. Each field initialiser below
/// matches its property's DefaultValue attribute, so the grid treats untouched values as defaults.
/// </summary>
[DefaultProperty("ServerAddress")]
sealed class ExchangeSettings {
	public ExchangeSettings(){
	}

	[DisplayName("Address"), Category("Exchange Server Details"), Description("The hostname or IP address of the Exchange server.")]
	public string ExchangeServerAddress {
		get {
			return this.exchangeServerAddress;
		}
		set {
			// Only the address and username are trimmed, for example "  srv01 " becomes "srv01";
			// null is stored as null.
			this.exchangeServerAddress = ((value != null) ? value.Trim() : null);
		}
	}

	[Description("The username of a user with sufficient Exchange rights to perform a migration."), Category("Exchange Server Details"), DisplayName("Username")]
	public string ExchangeUsername {
		get {
			return this.exchangeUsername;
		}
		set {
			this.exchangeUsername = ((value != null) ? value.Trim() : null);
		}
	}

	[PasswordPropertyText(true), DisplayName("Password"), Category("Exchange Server Details"), Description("The password for the specified user.")]
	public string ExchangePassword {
		get {
			return this.exchangePassword;
		}
		set {
			// The password is stored exactly as entered, with no trimming, so leading or trailing
			// spaces stay part of it.
			this.exchangePassword = value;
		}
	}

	[DefaultValue("exchange"), Category("Exchange Server Details"), DisplayName("Base URL"), Description("The base URL to access the Exchange system.  This should not start or end with a '/' character.")]
	public string ExchangeBaseUrl {
		get {
			return this.exchangeBaseUrl;
		}
		set {
			// A value such as "/exchange" or "exchange/" throws before assignment, so the field
			// keeps its previous value.
			if (value.StartsWith("/") || value.EndsWith("/"))
			{
				throw new Exception("The URL cannot start or end with a '/' character.      e.g. exchange");
			}
			this.exchangeBaseUrl = ((value != null) ? value.Trim() : null);
		}
	}

	[Description("Choose whether to use a secure, encrypted connection, or an unsecure connection."), DefaultValue(ConnectionProtocol.Https), DisplayName("Connection Protocol"), Category("Exchange Server Details")]
	public ConnectionProtocol ConnectionProtocol {
		get {
			return this.connectionProtocol;
		}
		set {
			this.connectionProtocol = value;
		}
	}

	[DefaultValue(AuthenticationMethod.Negotiate), Description("Choose the authentication method to use when authenticating against the Exchange server."), Category("Exchange Server Details"), DisplayName("Authentication Method")]
	public AuthenticationMethod AuthenticationMethod {
		get {
			return this.authenticationMethod;
		}
		set {
			this.authenticationMethod = value;
		}
	}

	[DisplayName("Test User Name"), Description("Specify the username to use when testing connections. For Exchange 2003 this should be the primary SMTP address of a test user. For Exchange 2000 this should be a URL to a users mailbox: e.g. http://server/exchange/testuser@domain.com."), Category("Exchange Server Details"), DefaultValue("")]
	public string ExchangeTestUserName {
		get {
			return this.exchangeTestUserName;
		}
		set {
			this.exchangeTestUserName = value;
		}
	}

	[DisplayName("Persist HTTP Connections"), Category("Exchange Server Details"), Description("Select whether HTTP connections will be persisted when making requests to the Exchange server."), DefaultValue(false)]
	public bool ExchangeKeepAlive {
		get {
			return this.exchangeKeepAlive;
		}
		set {
			this.exchangeKeepAlive = value;
		}
	}

	/// <summary>
	/// Unlike the Exchange address, this value is stored untrimmed.
	/// </summary>
	[Description("The hostname or IP of the Active Directory server to use. If one is not provided, the same address as that used for Exchange will be used."), DisplayName("Address"), Category("Active Directory Details")]
	public string ActiveDirectoryAddress {
		get {
			return this.activeDirectoryAddress;
		}
		set {
			this.activeDirectoryAddress = value;
		}
	}

	[DisplayName("Base DN"), Category("Active Directory Details"), Description("The base DN that will be used for searching for users within Active Directory.")]
	public string ActiveDirectoryBaseDN {
		get {
			return this.activeDirectoryBaseDN;
		}
		set {
			this.activeDirectoryBaseDN = value;
		}
	}

	[DisplayName("Configuration DN"), Category("Active Directory Details (Exchange 2000/2003 Pre SP1)"), Description("The configuration DN for your Exchange organisation.")]
	public string ConfigurationDN {
		get {
			return this.activeDirectoryConfigurationDN;
		}
		set {
			this.activeDirectoryConfigurationDN = value;
		}
	}

	[Description("The organisation name of your Exchange organisation."), Category("Active Directory Details (Exchange 2000/2003 Pre SP1)"), DisplayName("Organisation Name")]
	public string OrganisationName {
		get {
			return this.organisationName;
		}
		set {
			this.organisationName = value;
		}
	}

	/// <summary>
	/// The filter uses the well-known LDAP bitwise-AND matching rule. It keeps user objects whose
	/// userAccountControl does not have bit 2 set, which Active Directory uses to mark disabled
	/// accounts.
	/// </summary>
	[DefaultValue("(&(&(objectCategory=Person)(objectClass=user)(!(userAccountControl:1.2.840.113556.1.4.803:=2))))"), DisplayName("Search Filter"), Category("Active Directory Details"), Description("The LDAP filter that will be used for searching for users within Active Directory.")]
	public string ActiveDirectorySearchFilter {
		get {
			return this.activeDirectorySearchFilter;
		}
		set {
			this.activeDirectorySearchFilter = value;
		}
	}

	[DefaultValue(true), DisplayName("Include Public Folders in User List"), Category("Public Folders"), Description("Specifies whether Public Folders will be obtained when getting a user list.")]
	public bool ExchangeIncludePublicFoldersList {
		get {
			return this.exchangeIncludePublicFoldersList;
		}
		set {
			this.exchangeIncludePublicFoldersList = value;
		}
	}

	/// <summary>
	/// The initial values here must stay in step with the DefaultValue attributes above, or the
	/// grid will show unchanged settings as modified.
	/// </summary>
	private bool exchangeIncludePublicFoldersList = true;

	private bool exchangeKeepAlive;

	private string exchangeTestUserName = string.Empty;

	private string activeDirectorySearchFilter = "(&(&(objectCategory=Person)(objectClass=user)(!(userAccountControl:1.2.840.113556.1.4.803:=2))))";

	private AuthenticationMethod authenticationMethod = AuthenticationMethod.Negotiate;

	private ConnectionProtocol connectionProtocol = ConnectionProtocol.Https;

	private string exchangeBaseUrl = "exchange";

	private string exchangePassword = string.Empty;

	private string exchangeUsername = string.Empty;

	private string exchangeServerAddress = string.Empty;

	private string activeDirectoryAddress = string.Empty;

	private string activeDirectoryBaseDN = string.Empty;

	private string activeDirectoryConfigurationDN = string.Empty;

	private string organisationName = string.Empty;
}

/// <summary>
/// Options for migrating file system documents, edited through the same property grid attributes as
/// the Exchange settings.
/// </summary>
sealed class DocumentSettings {
	public DocumentSettings(){
	}

	private bool documentsResolveAdEmailAddresses = true;

	/// <summary>
	/// Has no initialiser, so it starts at the enum's zero value.
	/// </summary>
	private DocumentEmailSharingType documentsFileSystemSharingType;

	private List<string> documentsExcludedActiveDirectoryAccounts = new List<string>();

	private bool documentsTopLevelFolder = true;

	private bool documentsSetMigratingUserAsOwner = true;

	[DefaultValue(true), Category("Active Directory Options"), DisplayName("Resolve Email Addresses"), Description("Select whether to resolve email addresses from Active Directory for file system permissions")]
	public bool DocumentsResolveAdEmailAddresses {
		get {
			return this.documentsResolveAdEmailAddresses;
		}
		set {
			this.documentsResolveAdEmailAddresses = value;
		}
	}

	[DefaultValue(DocumentEmailSharingType.SameAsFileSystem), TypeConverter(typeof(CommonEnumConverter)), DisplayName("File System Document Sharing"), Category("Document Options"), Description("Choose whether the document should be shared as per the source file ACLs if they can be resolved to email addresses (see documentation).")]
	public DocumentEmailSharingType DocumentFileSystemSharingType {
		get {
			return this.documentsFileSystemSharingType;
		}
		set {
			this.documentsFileSystemSharingType = value;
		}
	}

	/// <summary>
	/// The custom editor edits the list as lines of text, and the type converter controls how it
	/// appears in the grid cell.
	/// </summary>
	[DisplayName("Excluded Account Permissions"), Category("Document Options"), Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor)), Description("Specify the list of NT account permissions, one per line in the format 'domain\\accountname', that will be ignored when migrating ACLs"), TypeConverter(typeof(StringListTypeConverter))]
	public List<string> DocumentsExcludedActiveDirectoryAccounts {
		get {
			return this.documentsExcludedActiveDirectoryAccounts;
		}
		set {
			// Each entry must pass IsValidNTAccount. The first bad entry shows a message box and
			// returns, so the whole new list is rejected and the old one stays. An empty list
			// passes.
			foreach (string account in value) {
				if (!account.IsValidNTAccount()) {
					MessageBoxEx.Show(string.Format("{0} is not a valid NT account string. Please specify the account in the format DOMAIN\\accountname", account), "Invalid Format", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
			}
			// The field then refers to the same list instance that was passed in.
			this.documentsExcludedActiveDirectoryAccounts = value;
		}
	}

	[Category("Document Options"), Description("Migrate files and folders into a top-level folder named the same as the top level file system folder"), DisplayName("Migrate Top Level Folder"), DefaultValue(true)]
	public bool DocumentsTopLevelFolder {
		get {
			return this.documentsTopLevelFolder;
		}
		set {
			this.documentsTopLevelFolder = value;
		}
	}

	[DefaultValue(true), DisplayName("Set Migrating User as Owner"), Category("Document Options"), Description("Change the file owner to the migrating user.  This setting also ensures that the file owner from the file system is added as a writer at the destination")]
	public bool DocumentsSetMigratingUserAsOwner {
		get {
			return this.documentsSetMigratingUserAsOwner;
		}
		set {
			this.documentsSetMigratingUserAsOwner = value;
		}
	}
}

/// <summary>
/// Check box renderer for ObjectListView that hides the box on rows whose types are not enabled.
/// </summary>
public sealed class UserCheckStateRenderer : CheckStateRenderer
{
	/// <summary>
	/// Both lists are kept by reference, so later changes to them by the caller change which rows
	/// show a check box.
	/// </summary>
	public UserCheckStateRenderer(List<UserType> exportObjectType, List<UserType> objectType)
	{
		this.exportObjectType = exportObjectType;
		this.objectType = objectType;
	}

	public override void Render(Graphics g, Rectangle r)
	{
		this.DrawBackground(g, r);
		// Without a column only the background is drawn.
		if (base.Column != null)
		{
			r = this.ApplyCellPadding(r);
			// The cast assumes every row object is a UserConfiguration; any other row type throws
			// InvalidCastException here.
			UserConfiguration userConfiguration = (UserConfiguration)base.RowObject;
			// Both tests must pass. A row whose export type is listed but whose object type is not
			// shows an empty cell.
			if (this.exportObjectType.Contains(userConfiguration.ExportObjectType) && this.objectType.Contains(userConfiguration.ObjectType))
			{
				CheckState checkState = base.Column.GetCheckState(userConfiguration);
				bool isPrinting = base.IsPrinting;
				// When printing, the renderer draws an image from the list view's small image list
				// instead of a themed control. That list must contain images keyed "checked",
				// "unchecked" and "indeterminate".
				if (isPrinting)
				{
					// Starts as "checked", and the two tests below replace it for the other two
					// states.
					string key = "checked";
					if (checkState == CheckState.Unchecked)
					{
						key = "unchecked";
					}
					if (checkState == CheckState.Indeterminate)
					{
						key = "indeterminate";
					}
					this.DrawAlignedImage(g, r, base.ListView.SmallImageList.Images[key]);
				}
				else
				{
					// On screen the box is sized and placed inside the padded cell, then drawn by
					// CheckBoxRenderer in the state matching the column value.
					r = this.CalculateCheckBoxBounds(g, r);
					CheckBoxRenderer.DrawCheckBox(g, r.Location, this.GetCheckBoxState(checkState));
				}
			}
		}
	}

	/// <summary>
	/// Allowed values for the row's ExportObjectType.
	/// </summary>
	private List<UserType> exportObjectType;

	/// <summary>
	/// Allowed values for the row's ObjectType.
	/// </summary>
	private List<UserType> objectType;
}

/*
 * Holds the Google account details shown and edited in a PropertyGrid: domain name, admin email,
 * test user email, service account email and private key path. The three email setters accept
 * null, empty or text that passes IsValidEmail and store it trimmed. Any other text shows an error
 * message box and leaves the previous value in place. The domain is trimmed without validation,
 * and the key path is stored exactly as given.
 */
using System;

/// <summary>
/// Used by the PropertyGrid to provide configuration for Google
/// </summary>
[System.ComponentModel.DefaultProperty("GoogleExportDomain")]
sealed internal class GoogleExportSettings
{
	/// <summary>
	/// Fields start as empty strings, so getters return "" rather than null until set; setters can
	/// still store null when handed null.
	/// </summary>
	private string _adminName = string.Empty;
	private string _testName = string.Empty;
	private string _domain = string.Empty;
	private string _certificatePath = string.Empty;
	private string _serviceAccountEmail = string.Empty;

	public GoogleExportSettings()
	{ }

	/// <summary>
	/// The domain for the export
	/// </summary>
	[System.ComponentModel.Category("Account Details"),
		  System.ComponentModel.Description("The name of the domain that is being migrated from/backed up."),
		  System.ComponentModel.DisplayName("Domain Name")]
	public string GoogleExportDomain
	{
		get { return _domain; }
		// The null check keeps a null as null instead of calling Trim on it; for example "
		// corp.local " is stored as "corp.local".
		set { _domain = (value == null) ? null : value.Trim(); }
	}

	/// <summary>
	/// Google Admin Name
	/// </summary>
	[System.ComponentModel.Category("Account Details"),
		  System.ComponentModel.Description("A Google Apps admin email address (this must be a primary domain administrator account)."),
		  System.ComponentModel.DisplayName("Admin Email")]
	public string GoogleExportAdminName
	{
		get { return _adminName; }
		set
		{
			// Null or empty skips validation so the field can be cleared; IsValidEmail sees the
			// untrimmed input.
			if (string.IsNullOrEmpty(value) || mireza.Common.StringUtil.IsValidEmail(value))
			{
				_adminName = (value == null) ? null : value.Trim();
			}
			else
			{
				// The setter returns normally after the message box, so _adminName keeps its
				// earlier value and the grid shows that value again.
				mireza.Common.MessageBoxEx.Show(Constants.ERROR_MSG_INVALID_EMAIL, Constants.BRAND_PRODUCT_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}
	}

	/// <summary>
	/// Test User Email
	/// </summary>
	[System.ComponentModel.Category("Account Details"),
		  System.ComponentModel.Description("The Google Apps email address that will be used to test connections (this user must have an account in the domain specified above)."),
		  System.ComponentModel.DisplayName("Test User Email")]
	public string GoogleExportTestName
	{
		get { return _testName; }
		set
		{
			if (string.IsNullOrEmpty(value) || mireza.Common.StringUtil.IsValidEmail(value))
			{
				// Same rule as the admin email: only null, empty or valid addresses replace
				// _testName.
				_testName = (value == null) ? null : value.Trim();
			}
			else
			{
				mireza.Common.MessageBoxEx.Show(Constants.ERROR_MSG_INVALID_EMAIL, Constants.BRAND_PRODUCT_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}
	}

	/// <summary>
	/// Google Service Account Email
	/// </summary>
	[System.ComponentModel.Category("Service Account Details"),
		  System.ComponentModel.Description("Your service account Email address, available after setting up a service account as described in the documentation."),
		  System.ComponentModel.DisplayName("Service Account Email Address")]
	public string ExportGoogleServiceAccountEmail
	{
		get { return _serviceAccountEmail; }
		set
		{
			// Rejected text leaves _serviceAccountEmail unchanged, as in the other email setters.
			if (string.IsNullOrEmpty(value) || mireza.Common.StringUtil.IsValidEmail(value))
			{
				_serviceAccountEmail = (value == null) ? null : value.Trim();
			}
			else
			{
				mireza.Common.MessageBoxEx.Show(Constants.ERROR_MSG_INVALID_EMAIL, Constants.BRAND_PRODUCT_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
		}
	}

	/// <summary>
	/// Full path to service account private key
	/// </summary>
	[System.ComponentModel.Category("Service Account Details"),
		  System.ComponentModel.Description("The location of your service account private key. Please provide the full path."),
		  System.ComponentModel.DisplayName("Private Key Path"),
		  System.ComponentModel.Editor(typeof(mireza.Common.UI.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public string ExportGoogleCertificatePath
	{
		get { return _certificatePath; }
		// Unlike the other properties, the path is neither trimmed nor checked; the Editor
		// attribute attaches FileNameEditor as the grid's UITypeEditor for this value.
		set { _certificatePath = value; }
	}
}

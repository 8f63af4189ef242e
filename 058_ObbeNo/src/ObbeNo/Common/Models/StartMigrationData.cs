namespace PoweredBy.Common.Models;

/// <summary>
/// This tuple specifies data that initiator side (user seats) should pass to ZenroVo service for launch the Migration
/// </summary>
[Serializable]
public struct StartMigrationData
{
	/// <summary>
	/// This is a CustomerId identifier
	/// </summary>
	public Guid CustomerId { get; set; }

	/// <summary>
	/// This field contains the Id of Project-Configuration pair that will be launched
	/// </summary>
	public Guid ProjectId { get; set; }

	/// <summary>
	/// This field contains the name of Project-Configuration pair that will be launched
	/// </summary>
	public string ConfigurationName { get; set; }

	/// <summary>
	/// This field given from the user browser - through WEB API that call the Migration service
	/// </summary>
	public Guid UserId { get; set; }

	/// <summary>
	/// This field given from the user browser - through WEB API that call the Migration service
	/// </summary>
	public string UserName { get; set; }

	/// <summary>
	/// This field given from the user browser - through WEB API that call the Migration service
	/// </summary>
	public string UserAgent { get; set; }

	/// <summary>
	/// This field given from the user browser - through WEB API that call the Migration service
	/// </summary>
	public string IpAddress { get; set; }

	/// <summary>
	/// This field given from the user browser - through WEB API that call the Migration service
	/// </summary>
	public string ApplicationName { get; set; }

	/// <summary>
	/// This field contains the source id which given from the user (Export.Root)
	/// </summary>
	public string RootId { get; set; }

	/// <summary>
	/// This field specify if user want to use this call only for checking users
	/// </summary>
	public bool CheckUsersOnly { get; set; }

	/// <summary>
	/// Stores actual serialized configuration data 
	/// </summary>
	public string SerializedConfigurationData { get; set; }

	/// <summary>
	/// Stores start migration data key value retrieved from client application
	/// </summary>
	public string Key { get; set; }

	/// <summary>
	/// Stores serialized key-value pair that is required for starting migration for file data services
	/// </summary>
	public string SerializedFilesData { get; set; }

	/// <summary>
	/// Stores information about whether server should prepare import data file for download on desktop-import mode. The export file will automatically deleted after download completes.
	/// </summary>
	public bool IsRequestForDesktop { get; set; }

	/// <summary>
	/// Stores a boolean that indicates whether start migration launched to re-run the failed migration items. (The item doesn't meet checksum validation)
	/// </summary>
	public bool RetryFailedItems { get; set; }

	/// <summary>
	/// Stores a client session Id
	/// </summary>
	public Guid? SessionId { get; set; }

	/// <summary>
	/// Because this is a struct, a default instance leaves every string here and above null even
	/// though the types are declared non-nullable. Copies are made on assignment, so editing a copy
	/// does not change the original.
	/// </summary>
	public string BatchConfigSettingsHash { get; set; }
}

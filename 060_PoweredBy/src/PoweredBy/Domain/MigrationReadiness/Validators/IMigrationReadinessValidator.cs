using mireza.Common.MigrationReadiness;
using PoweredBy.Localization.Attributes;
using System;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

/// <summary>
/// One readiness test. Order sets its position among the other validators, and ValidateCompleted is
/// raised when validation finishes.
/// </summary>
public interface IMigrationReadinessValidator
{
	/// <summary>
	/// Gets validator id 
	/// </summary>
	Guid Id { get; }

	/// <summary>
	/// Gets validator order in validators collection
	/// </summary>
	int Order { get; }

	/// <summary>
	/// Validates concrete test
	/// </summary>
	/// <returns>Validation result</returns>
	BaseValidateResult Validate();

	/// <summary>
	/// Gets the type of validator
	/// </summary>
	ValidatorType ValidatorType { get; }

	/// <summary>
	/// Gets the title of the test
	/// </summary>
	string TestTitle { get; }

	/// <summary>
	/// This event is emitted when validator validation is complete
	/// </summary>
	event EventHandler<BaseValidateResult> ValidateCompleted;
}

/// <summary>
/// Readiness validator type
/// </summary>
public enum ValidatorType
{
	/// <summary>
	/// This validator is designed for source setting validation, it's type will be displayed as
	/// tests title
	/// </summary>
	[Localization( "Settings_Source_Section" )]
	SourceSettings = 0,

	/// <summary>
	/// This validator is designed for destination setting validation, it's type will be displayed as
	/// tests title
	/// </summary>
	[Localization( "Settings_Destination_Section" )]
	DestinationSettings = 10,

	/// <summary>
	/// This validator is designed for general setting validations, it's type will be displayed as
	/// tests title
	/// </summary>
	[Localization( "Settings_General_Section" )]
	GeneralSettings = 20,

	/// <summary>
	/// This validator is designed for gathering statistic from source and destination domain, it's type will be displayed as
	/// tests title
	/// </summary>
	[Localization( "Obtain_DomainData_Section" )]
	ItemsObtain = 30,

	/// <summary>
	/// This validator is designed for running address replacements, it's type will be displayed as
	/// tests title
	/// </summary>
	[Localization( "Domain_Address_Replacement_Section" )]
	AddressReplacement = 40,

	/// <summary>
	/// This validator is designed for drive readiness
	/// </summary>
	[Localization( "Drive_Readiness_Section" )]
	GoogleDrive = 50
}

/*
 * Declares no members, so instances carry no settings of their own.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class MailArchiveExportAdvancedSettings
{
}

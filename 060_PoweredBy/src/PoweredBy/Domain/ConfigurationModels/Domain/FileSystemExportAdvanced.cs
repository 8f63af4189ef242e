/*
 * Empty type for the advanced file-system export options.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class FileSystemExportAdvanced
    {
        
    }

}

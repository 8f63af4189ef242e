/*
 * An empty advanced-settings type that serves as FileSystemExportModel's IConfigurationModel type
 * argument.
 */
using System.ComponentModel.DataAnnotations;


namespace PoweredBy.Web.Models.Configuration
{
    public class FileSystemExportAdvancedModel   
    {
     
        #region CTORS

        public FileSystemExportAdvancedModel() { }

        #endregion

    }
}

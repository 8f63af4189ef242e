using System.Collections.Generic;

namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// Defines an interface for Oracle communications vCard file related actions
    /// </summary>
    public interface IVCardProcessor
    {
        /// <summary>
        /// Process VCF File
        /// </summary>
        /// <param name="addressbook"></param>
        /// <param name="filePath"></param>
        void ProcessVCF(string addressbook, string filePath);

        /// <summary>
        /// Process VCF File
        /// </summary>
        /// <param name="addressbook"></param>
        /// <param name="lines"></param>
        void ProcessVCF(string addressbook, List<string> lines);
    }
}

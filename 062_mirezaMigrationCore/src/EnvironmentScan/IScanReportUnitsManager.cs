using System.Collections.Generic;
using CsvHelper.Configuration;

// ReSharper disable TooManyArguments

namespace mireza.Migration.Core.EnvironmentScan
{
   /// <summary>
   /// Objects that manages objects of <see cref="BaseEnvironmentScanUnit"/>. This could be files, emails, so on.
   /// </summary>
   public interface IScanReportUnitsManager
   {
      /// <summary>
      /// Saves a new item to the scan units collection and stores it for later processing.
      /// </summary>
      /// <param name="unit">The unit.</param>
      void Save(BaseEnvironmentScanUnit unit);

      /// <summary>
      /// Cleans up any resources used by the implementation.
      /// </summary>
      void CleanUp();

      /// <summary>
      /// Generates a csv report to the file name provided, using the CSV Mapping given and making sure
      /// that extra columns will match.
      /// </summary>
      /// <param name="fileName">Name of the file.</param>
      /// <param name="mapping">The mapping.</param>
      /// <param name="userIds">The user ids.</param>
      /// <returns></returns>
      bool GenerateReport(string fileName, ClassMap mapping, IEnumerable<string> userIds);
   }
}

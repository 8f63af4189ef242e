using System.Threading.Tasks;

namespace mireza.Migration.Core.EnvironmentScan
{
   /// <summary>
   /// Interface for objects that processes an Environment Scan Process
   /// </summary>
   public interface IEnvironmentScanner
   {
      /// <summary>
      /// Processes the environment scan for the configuration details and environment information provided.
      /// </summary>
      Task Process(EnvironmentScanProcessOptions options);

      /// <summary>
      /// Cleans up all the resources at the end of the process.
      /// </summary>
      void CleanUp();
   }
}

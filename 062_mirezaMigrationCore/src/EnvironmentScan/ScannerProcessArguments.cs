/*
 * Carries a configuration file path and the scan options to a scanner process.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
    public class ScannerProcessArguments
    {
        public ScannerProcessArguments() { }

        public string ConfigurationPath{ get; set; }

        public EnvironmentScanProcessOptions Options { get; set; }

    }
}

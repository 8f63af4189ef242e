/*
 * Runs a new custom bootstrapper application through WiX, then always returns 0.
 */
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA
{
	class Program
	{
		static int Main()
		{
			ManagedBootstrapperApplication.Run(new CustomBootstrapperApplication());
			return 0;
		}
	}
}

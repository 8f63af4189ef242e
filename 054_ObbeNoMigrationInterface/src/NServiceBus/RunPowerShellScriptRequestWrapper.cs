/*
 * Plain IMessage wrapping a single ExecutePowershellParametersDto in its Request property, with no
 * logic of its own.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using mireza.Migration.Core;

    public class RunPowerShellScriptRequestWrapper : IMessage
    {
        #region Public Properties

        public ExecutePowershellParametersDto Request { get; set; }

        #endregion Public Properties
    }
}

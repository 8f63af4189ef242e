/*
 * Plain IMessage whose only content is a PowerShellFunctionContext, exposed as a settable Context
 * property.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using Common;
    using mireza.Migration.Core;
    using global::NServiceBus;

    public class RunPowerShellFunctionRequestWrapper : IMessage
    {
        #region Public Properties

        public PowerShellFunctionContext Context { get; set; }

        #endregion Public Properties
    }
}

/*
 * Declares a mapping from a MigrationState, with optional details text, to a
 * MigrationFailureReason.
 */
namespace mireza.Migration.Core
{
    public interface IMigrationFailureReasonManager
    {
        MigrationFailureReason TranslateMigrationFailureReason(MigrationState state, string details = null);
    }
}

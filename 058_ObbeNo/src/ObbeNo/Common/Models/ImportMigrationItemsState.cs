/*
 * States of a migration item import; an unset value reads as None.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ImportMigrationItemsState
    {
        None,
        InProgress,
        Completed,
        CompletedState,
        RunningState,
        UndefinedState
    }
}

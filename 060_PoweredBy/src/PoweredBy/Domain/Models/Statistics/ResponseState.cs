/*
 * Lists response outcomes: success, failure, not found, or still waiting.
 */
namespace PoweredBy.Domain.Models.Statistics;

public enum ResponseState
{
    Success,
    Failed,
    NotFound,
    Waiting
}

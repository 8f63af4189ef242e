/*
 * Names the stages of a coexistence run, each with a display label in its Description attribute;
 * values step by ten, and three aliases reuse existing numbers.
 */
using System.ComponentModel;

namespace PoweredBy.Common.Models.CoExistence
{
    public enum OfficeCoExistenceStatus
    {
        [Description("None")]
        None = 0,

        [Description("Queueing")]
        Queueing = 10,

        [Description("Preparing Data")]
        PreparingData = 20,

        [Description("In Progress")]
        InProgress = 30,

        [Description("Cancelling")]
        Cancelling = 40,

        [Description("Completed With Warnings")]
        CompletedWithWarnings = 50,

        [Description("Cancelled")]
        Cancelled = 60,

        [Description("Failed")]
        Failed = 70,

        [Description("Completed")]
        Completed = 80,

        // Other names callers give the same states.
        Created = Queueing,
        /// <summary>
        /// Aliases share their target's number, so ToString on such a value may give either name.
        /// </summary>
        Started = InProgress,
        Canceling = Cancelling
    }
}

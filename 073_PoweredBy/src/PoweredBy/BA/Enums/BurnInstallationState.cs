/*
 * Names three installation stages, numbered 0 to 2 in declared order.
 */
using System.Diagnostics.CodeAnalysis;


namespace PoweredBy.BA.Enums;


public enum BurnInstallationState
{
    Initializing,
    Applying,
    Applied,
}

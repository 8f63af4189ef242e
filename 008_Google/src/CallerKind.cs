using System;

/// <summary>
/// How StringResolver was reached; each flag changes the key of its resource stream.
/// </summary>
[Flags]
internal enum CallerKind
{
    Reflected = 1,
    Trusted = 2,
    Unverified = 4
}

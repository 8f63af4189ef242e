/*
 * Attribute with no members, applied to classes or methods as a tag.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
internal sealed class MarkerAttribute : Attribute
{
    public MarkerAttribute()
    {
    }
}

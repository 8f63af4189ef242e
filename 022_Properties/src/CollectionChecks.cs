/*
 * Reports whether a list holds any element, throwing ArgumentNullException when the list is null.
 */
using System;

internal static class CollectionChecks
{
  internal static bool HasItems<T>(this System.Collections.Generic.List<T> source)
  {
    if (source == null)
      throw new ArgumentNullException();
    return source.Count != 0;
  }
}

using System;
using System.Runtime.InteropServices;
namespace PoweredBy.Localization;  // one assembly now: keeps this helper apart from 052's ArrayHelper

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelper {
    internal static T GetFirstElement<T>(T[] array) {
        // A null array throws rather than returning default.
        if (array == null) {
            throw new ArgumentNullException();
        }
        if (array.Length != 0) {
            return array[0];
        }
        // An empty array yields default(T), so null for reference types, zero for numbers.
        return default(T);
    }
}

/*
 * Lazily yields, as FieldValue, the value this instance holds in each public instance field that
 * FieldReader itself declares.
 */
using System.Collections.Generic;
using System.Reflection;

internal sealed class FieldReader {
    private IEnumerable<FieldValue> GetFieldValues() {
        // DeclaredOnly leaves out inherited fields; static and non-public fields are excluded as
        // well.
        FieldInfo[] fields = typeof(FieldReader).GetFields(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance);
        foreach (FieldInfo field in fields) {
            FieldValue value = (FieldValue) field.GetValue(this);
            yield return value;
        }
    }
}

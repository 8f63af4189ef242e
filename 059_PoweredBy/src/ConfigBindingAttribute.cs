/*
 * Attribute for properties and parameters that holds a single ColumnRole. The value is fixed in
 * the constructor and read back through GetBinding.
 */
using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
internal sealed class ConfigBindingAttribute : Attribute
{
    private ColumnRole _binding;

    public ConfigBindingAttribute(ColumnRole binding)
    {
        SetBinding(binding);
    }

    public ColumnRole GetBinding()
    {
        return _binding;
    }

    private void SetBinding(ColumnRole binding)
    {
        _binding = binding;
    }
}

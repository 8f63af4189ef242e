using System.Collections.Generic;

namespace mireza.Common.UI;

/// <summary>A list of name/value pairs edited in CustomNameValuePairForm.</summary>
public class NameValuePairListProperty : IProperty<List<NameValueStringPair>>
{
    public List<NameValueStringPair> Item { get; set; } = new();

    public virtual string Description => "Name Value Pair Form";
}

/// <summary>A list of extended MAPI property names edited in CustomMapiPropertyForm.</summary>
public class ExtendedMapiPropertyListProperty : IProperty<List<ExtendedMapiPropertyName>>
{
    public List<ExtendedMapiPropertyName> Item { get; set; } = new();

    public virtual string Description => "Extended MAPI Properties";
}

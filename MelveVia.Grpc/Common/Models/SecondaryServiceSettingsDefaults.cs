using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The settings a secondary service takes from the primary when it has none of its own.
    /// </summary>
    public class SecondaryServiceSettingsDefaults
    {

    }
}

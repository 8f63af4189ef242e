/*
 * Holds one row of the headerless count CSV: an account string and an integer count.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
    public class ExportCSVResult
    {
        public String Account { get; set; }
        public Int32 Count { get; set; }
    }
}

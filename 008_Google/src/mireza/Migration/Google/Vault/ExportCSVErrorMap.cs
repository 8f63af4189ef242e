/*
 * Maps the columns of the export error CSV onto ExportCSVError by header name. Every column is
 * optional, so a file that lacks some of them is still read.
 */
using CsvHelper.Configuration;

namespace mireza.Migration.Google.Vault
{
    public sealed class ExportCSVErrorMap : ClassMap<ExportCSVError>
    {
        public ExportCSVErrorMap()
        {
            Map(e => e.DocumentId).Name("DocumentId").Optional();
            Map(e => e.DocumentType).Name("DocumentType").Optional();
            Map(e => e.FileType).Name("FileType").Optional();
            Map(e => e.ErrorDescription).Name("ErrorDescription").Optional();
            Map(e => e.RFC822MessageId).Name("RFC822MessageId").Optional();
        }
    }
}

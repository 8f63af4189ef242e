namespace mireza.Common.Exceptions
{
    /// <summary>
    /// The message text of export and import exceptions: the side of the migration that failed,
    /// then the message ("Export error: ...", "Import error: ..."). A message that already starts
    /// with that prefix is not prefixed again, so wrapping an exception keeps one prefix.
    /// </summary>
    public static class ExceptionMessageBuilder
    {
        public const string ExportPrefix = "Export error";
        public const string ImportPrefix = "Import error";

        public static string BuildExportException(string message)
        {
            return Build(ExportPrefix, message);
        }

        public static string BuildImportException(string message)
        {
            return Build(ImportPrefix, message);
        }

        private static string Build(string prefix, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return prefix;
            }

            return message.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? message : $"{prefix}: {message}";
        }
    }
}

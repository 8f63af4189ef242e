/*
 * Editable user record used by the web layer. It holds export and import names and types,
 * migration and priority flags, paths, credentials, one flag per item kind and object references.
 * String fields go through SanitizeJsonConvertor during Json.NET processing. The two type
 * properties are virtual so a subclass can change how they serialize.
 */
namespace PoweredBy.Web.Models.Users
{
    using Newtonsoft.Json;

    using PoweredBy.Domain.Json;

    using mireza.Migration.Core;

    public class UserModel
    {
        /// <summary>
        /// Seven strings start empty, while InternalId, DocumentsDestinationPath, ObjectRef and
        /// ImportObjectRef remain null.
        /// </summary>
        public UserModel()
        {
            ExportName = string.Empty;
            ImportName = string.Empty;
            Password = string.Empty;
            DocumentsPath = string.Empty;
            ArchivePath = string.Empty;
            Description = string.Empty;
            Name = string.Empty;
        }

        /// <summary>
        /// Virtual so UserPreviewModel can override both type properties and attach a different
        /// converter.
        /// </summary>
        public virtual UserType ExportType { get; set; }

        public virtual UserType ImportType { get; set; }

        public bool Migrate { get; set; }

        public bool IsPriority { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Each string marked this way is read and written through SanitizeJsonConvertor instead of
        /// the default string handling.
        /// </summary>
        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string InternalId { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string ExportName { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Name { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Description { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string ImportName { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Password { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string DocumentsPath { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string DocumentsDestinationPath { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string ArchivePath { get; set; }

        public bool Mail { get; set; }

        public bool Contacts { get; set; }

        public bool Tasks { get; set; }

        public bool Drive { get; set; }

        public bool Calendar { get; set; }

        public bool Sites { get; set; }

        public bool Notes { get; set; }

        public bool Channels { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit false.
        /// </summary>
        public bool? SendEmailOnComplete { get; set; }

        public string ObjectRef { get; set; }

        public string ImportObjectRef { get; set; }

        public bool IsSelected { get; set; }
    }
}

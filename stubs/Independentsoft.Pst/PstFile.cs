// Stand-in for Independentsoft Pst (PstFile): a personal-folders file. The stand-in file is a
// JSON document holding the folder tree with its items; PstFile reads it, and Save writes one,
// so what the callers read round-trips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Independentsoft.Pst
{
    public class PstFile : IDisposable
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new PstTypesOnly(),
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            Formatting = Formatting.Indented
        };

        /// <summary>An empty file: a root folder holding the mailbox root ("Top of Personal Folders").</summary>
        public PstFile()
        {
            Root = new Folder { Id = 1, DisplayName = string.Empty };
            MailboxRoot = new Folder { Id = 2, DisplayName = "Top of Personal Folders" };
            Root.Folders.Add(MailboxRoot);
            Encoding = Encoding.UTF8;
        }

        /// <summary>Opens a file; 8-bit string properties are read in the given encoding.</summary>
        public PstFile(string filePath, Encoding encoding)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException("PST file not found", filePath);
            Encoding = encoding ?? Encoding.UTF8;
            Document document;
            try
            {
                document = JsonConvert.DeserializeObject<Document>(File.ReadAllText(filePath, Encoding.UTF8), Settings);
            }
            catch (JsonException e)
            {
                throw new InvalidDataException("Not a personal-folders file: " + filePath, e);
            }
            if (document?.Root == null) throw new InvalidDataException("Not a personal-folders file: " + filePath);

            Root = document.Root;
            Root.Attach(this, null);
            MailboxRoot = GetFolder(document.MailboxRootId) ?? Root;
        }

        internal Encoding Encoding { get; }

        public Folder Root { get; }

        /// <summary>The top of the mailbox's folder tree.</summary>
        public Folder MailboxRoot { get; }

        /// <summary>The folder with that id anywhere in the file, or null.</summary>
        public Folder GetFolder(long folderId)
        {
            return Root.Id == folderId ? Root : Root.GetFolders(true).FirstOrDefault(f => f.Id == folderId);
        }

        /// <summary>Writes the file so that PstFile(path, encoding) reads it back.</summary>
        public void Save(string filePath)
        {
            var document = new Document { MailboxRootId = MailboxRoot.Id, Root = Root };
            File.WriteAllText(filePath, JsonConvert.SerializeObject(document, Settings), Encoding.UTF8);
        }

        public void Dispose()
        {
        }

        private sealed class Document
        {
            public long MailboxRootId { get; set; }
            public Folder Root { get; set; }
        }

        /// <summary>Type names in the file may only name this library's item and tag types.</summary>
        private sealed class PstTypesOnly : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                var type = typeof(PstFile).Assembly.GetType(typeName);
                if (type == null || type.Namespace != typeof(PstFile).Namespace) throw new JsonSerializationException("Type not allowed in a PST file: " + typeName);
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }
    }
}

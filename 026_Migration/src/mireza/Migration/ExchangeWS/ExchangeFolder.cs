using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;
using Independentsoft.Exchange;
using NLog;
using System;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Represents an Exchange folder
    /// </summary>
    public class ExchangeFolder : IDisposable
    {
        /// <summary>
        /// Plain holder of type, name and id; all fields stay null or default until the properties
        /// are set.
        /// </summary>
        private BasicFolderType matchedType;
        private string name;
        private FolderId folderid;

        /// <summary>
        /// Initializes a new instance of the ExchangeFolder
        /// </summary>
        public ExchangeFolder()
        {
        }

        /// <summary>
        /// Disposes of resources used by the folder
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets or sets the folder type
        /// </summary>
        public BasicFolderType FolderType { get => this.matchedType; set => this.matchedType = value; }

        /// <summary>
        /// Gets or sets the folder name
        /// </summary>
        public string Name { get => this.name; set => this.name = value; }

        /// <summary>
        /// Gets or sets the folder ID
        /// </summary>
        public FolderId FolderId { get => this.folderid; set => this.folderid = value; }
    }
}

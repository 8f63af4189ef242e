/*
 * Serializable folder description whose identity fields are set once through the constructor,
 * while HasSubfolders stays publicly settable and starts false.
 */
namespace mireza.Migration.Core
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class FolderInfo
    {
        public FolderInfo(string id, string name, string owner, DateTime? lastModified, bool isSubroot)
        {
            this.Id = id;
            this.Name = name;
            this.Owner = owner;
            this.LastModified = lastModified;
            this.IsSubroot = isSubroot;
        }

        /// <summary>
        /// Protected setters here and below let only this type and its subclasses change values
        /// after construction.
        /// </summary>
        [DataMember]
        public string Id { get; protected set; }

        [DataMember]
        public bool IsSubroot { get; protected set; }

        [DataMember]
        public string Name { get; protected set; }

        [DataMember]
        public string Owner { get; protected set; }

        [DataMember]
        public DateTime? LastModified { get; protected set; } 

        [DataMember]
        public bool HasSubfolders { get; set; }
    }
}

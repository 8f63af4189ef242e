// Stand-in for the GroupWise admin API (Interop.AdminTypeLibrary): the system with its users,
// resources and distribution lists, read from <StandInDataFolder>/GroupWise/system.json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using StandIns;

namespace Interop.AdminTypeLibrary
{
    public enum AddressFormatConstants { FML_GIVEN_SURNAME, FML_MF, FML_MF_FIRST_INITIAL, FML_NONE, FML_SURNAME, FML_SURNAME_GIVEN, FML_USERID, FML_USERID_PO }
    public enum ObjTypeConstants { OBJ_TYPE_DISTRIBUTION_LIST, OBJ_TYPE_POST_OFFICE }

    public class AdminCollection<T> : ICollection<T>
    {
        internal readonly List<T> List = new List<T>();
        public int Count => List.Count;
        public T Item(int index) => List[index - 1];
        public void Add(T item) => List.Add(item);
        public void Clear() => List.Clear();
        public bool Contains(T item) => List.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => List.CopyTo(array, arrayIndex);
        public bool Remove(T item) => List.Remove(item);
        public bool IsReadOnly => false;
        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class Domain { public string Name { get; set; } }
    public class PostOffice { public string Name { get; set; } }

    public class User
    {
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string MailboxID { get; set; }
        public bool External { get; set; }
        public string PostOfficeName { get; set; }
        public string DomainName { get; set; }
        [JsonIgnore] public object PostOffice => new PostOffice { Name = PostOfficeName };
        [JsonIgnore] public object Domain => new Domain { Name = DomainName };
    }

    public class User3 : User
    {
        public string AccountID { get; set; }
        public int AddressFormat { get; set; }
        public string InternetDomainName { get; set; }
    }

    public class Resource
    {
        public string Name { get; set; }
        public string PostOfficeName { get; set; }
        public string DomainName { get; set; }
        [JsonIgnore] public object PostOffice => new PostOffice { Name = PostOfficeName };
        [JsonIgnore] public object Domain => new Domain { Name = DomainName };
    }

    public class DLMember
    {
        /// <summary>The member: a user (post office and domain included) or a nested list by name.</summary>
        public User3 Member { get; set; }
        public ObjTypeConstants? MemberType { get; set; }
    }

    public class DLMembers : AdminCollection<DLMember> { }

    public class DistributionList
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DLMembers Membership { get; set; } = new DLMembers();
    }

    public class Users : AdminCollection<User3> { }
    public class Resources : AdminCollection<Resource> { }

    public class DistributionLists : AdminCollection<DistributionList>
    {
        /// <summary>The list with that id (or name); null when there is none.</summary>
        public DistributionList Item(string id) => List.FirstOrDefault(d => d.Id == id || d.Name == id);
    }

    public class System
    {
        public Users Users { get; set; } = new Users();
        public Resources Resources { get; set; } = new Resources();
        public DistributionLists DistributionLists { get; set; } = new DistributionLists();

        private void Load()
        {
            var path = Path.Combine(StandInStore.Folder, "GroupWise", "system.json");
            if (!File.Exists(path)) throw new FileNotFoundException("GroupWise system not found", path);
            JsonConvert.PopulateObject(File.ReadAllText(path), this, new JsonSerializerSettings { Converters = { new StringEnumConverter() } });
        }

        /// <summary>Connects to the domain database (the path is not needed here).</summary>
        public void Connect(string domainPath) => Load();

        public void ConnectByDN(string domain, string tree) => Load();
    }

    public class SystemClass : System { }
}

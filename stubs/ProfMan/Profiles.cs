// Stand-in for the ProfMan mail-profile library (a COM library for Outlook's MAPI profiles, which
// can't run here). It keeps the profiles of this machine in profman/profiles.json under the
// stand-in data folder, with the members that the Cloud Config profile migrators call.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;

namespace ProfMan
{
    /// <summary>The profiles of this machine; indexes are 1-based, as in MAPI's collections.</summary>
    public class Profiles
    {
        internal const string StoreName = "profman/profiles.json";
        internal readonly List<ProfileData> Data;

        public Profiles()
        {
            Data = StandInStore.Load<List<ProfileData>>(StoreName);
        }

        public int Count => Data.Count;

        public Profile this[int index] => new Profile(this, Data[index - 1]);

        public Profile DefaultProfile
        {
            get
            {
                var data = Data.FirstOrDefault(p => p.Default);
                if (data == null)
                    throw new InvalidOperationException("There is no default profile");
                return new Profile(this, data);
            }
        }

        public Profile Add(string name)
        {
            if (Data.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"Profile '{name}' already exists");
            var data = new ProfileData { Name = name };
            Data.Add(data);
            Save();
            return new Profile(this, data);
        }

        internal void Save() => StandInStore.Save(StoreName, Data);
    }

    public class Profile
    {
        private readonly Profiles _owner;
        private readonly ProfileData _data;

        internal Profile(Profiles owner, ProfileData data)
        {
            _owner = owner;
            _data = data;
        }

        public string Name => _data.Name;

        public bool Default
        {
            get => _data.Default;
            set
            {
                if (value)
                    _owner.Data.ForEach(p => p.Default = false);
                _data.Default = value;
                _owner.Save();
            }
        }

        public Services Services => new Services(_owner, _data);

        public ProfSect GlobalProfSect => new ProfSect(_owner, _data.GlobalSection);
    }

    public class Services
    {
        // MAPI's tags that tie an Exchange service to its providers' sections.
        private const int PR_EMSMDB_SECTION_UID = 0x3D150102;
        private const int PR_STORE_PROVIDERS = 0x3D000102;

        private readonly Profiles _owner;
        private readonly ProfileData _profile;

        internal Services(Profiles owner, ProfileData profile)
        {
            _owner = owner;
            _profile = profile;
        }

        /// <summary>Adds a message service. It gets a transport provider and a message store
        /// provider, and its own section names them as MAPI does.</summary>
        public Service Add(string serviceName, string displayName)
        {
            var service = new ServiceData { Name = serviceName, DisplayName = displayName };
            var transport = new ProviderData { DisplayName = displayName + " Transport" };
            var store = new ProviderData { DisplayName = displayName + " Message Store" };
            service.Providers.Add(transport);
            service.Providers.Add(store);
            service.Section[PR_EMSMDB_SECTION_UID] = transport.Uid;
            service.Section[PR_STORE_PROVIDERS] = store.Uid;
            _profile.Services.Add(service);
            _owner.Save();
            return new Service(_owner, service);
        }
    }

    public class Service
    {
        private readonly Profiles _owner;
        private readonly ServiceData _data;

        internal Service(Profiles owner, ServiceData data)
        {
            _owner = owner;
            _data = data;
        }

        public ProfSect ProfSect => new ProfSect(_owner, _data.Section);

        public Providers Providers => new Providers(_owner, _data.Providers);
    }

    public class Providers
    {
        private readonly Profiles _owner;
        private readonly List<ProviderData> _data;

        internal Providers(Profiles owner, List<ProviderData> data)
        {
            _owner = owner;
            _data = data;
        }

        public int Count => _data.Count;

        public Provider this[int index] => new Provider(_owner, _data[index - 1]);
    }

    public class Provider
    {
        private readonly Profiles _owner;
        private readonly ProviderData _data;

        internal Provider(Profiles owner, ProviderData data)
        {
            _owner = owner;
            _data = data;
        }

        public string UID => _data.Uid;

        public string DisplayName => _data.DisplayName;

        public ProfSect ProfSect => new ProfSect(_owner, _data.Section);
    }

    /// <summary>A profile section: property values by MAPI property tag; a missing one is null.</summary>
    public class ProfSect
    {
        private readonly Profiles _owner;
        private readonly Dictionary<int, object> _values;

        internal ProfSect(Profiles owner, Dictionary<int, object> values)
        {
            _owner = owner;
            _values = values;
        }

        public object this[int propTag]
        {
            get => _values.TryGetValue(propTag, out var value) ? value : null;
            set
            {
                _values[propTag] = value;
                _owner.Save();
            }
        }
    }

    internal class ProfileData
    {
        public string Name { get; set; }
        public bool Default { get; set; }
        public Dictionary<int, object> GlobalSection { get; set; } = new Dictionary<int, object>();
        public List<ServiceData> Services { get; set; } = new List<ServiceData>();
    }

    internal class ServiceData
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public Dictionary<int, object> Section { get; set; } = new Dictionary<int, object>();
        public List<ProviderData> Providers { get; set; } = new List<ProviderData>();
    }

    internal class ProviderData
    {
        public string Uid { get; set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string DisplayName { get; set; }
        public Dictionary<int, object> Section { get; set; } = new Dictionary<int, object>();
    }
}

// Stand-in for WebApi.Hal: the base class of a HAL resource. Subclasses set Href/Rel and add links
// in CreateHypermedia, which the formatter calls before writing the resource.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WebApi.Hal
{
    public abstract class Representation
    {
        private bool _hypermediaCreated;

        protected Representation()
        {
            Links = new List<Link>();
        }

        [JsonIgnore]
        public string Href { get; set; }

        [JsonIgnore]
        public string Rel { get; set; }

        [JsonIgnore]
        public string LinkName { get; set; }

        [JsonIgnore]
        public IList<Link> Links { get; set; }

        /// <summary>Adds the resource's links; called once, before the resource is written.</summary>
        protected virtual void CreateHypermedia()
        {
        }

        /// <summary>Runs CreateHypermedia once and returns the links with "self" first.</summary>
        public IList<Link> BuildLinks()
        {
            if (!_hypermediaCreated)
            {
                _hypermediaCreated = true;
                CreateHypermedia();
            }
            var result = new List<Link>();
            if (!string.IsNullOrEmpty(Href) && !HasSelf()) result.Add(new Link("self", Href));
            result.AddRange(Links);
            return result;
        }

        private bool HasSelf()
        {
            foreach (var link in Links)
                if (link != null && link.Rel == "self") return true;
            return false;
        }
    }
}

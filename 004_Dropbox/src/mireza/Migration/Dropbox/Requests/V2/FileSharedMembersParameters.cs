/*
 * Request body naming a file, whether inherited members count, a result limit and the actions to
 * check; Newtonsoft.Json writes it under snake_case keys, with the actions as .tag-wrapped Tag
 * values.
 */
using mireza.Migration.Dropbox.Models.V2;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox.Requests.V2
{
    public class FileSharedMembersParameters
    {
        private string _file;
        private bool _includeInherited;
        private int _limit;
        private List<Tag> _actions;

        public FileSharedMembersParameters()
        {

        }

        [JsonProperty("file")]
        public string File { get => _file; set => _file = value; }

        [JsonProperty("include_inherited")]
        public bool IncludeInherited { get => _includeInherited; set => _includeInherited = value; }

        /// <summary>
        /// Limit is a plain int, so leaving it unset sends 0 rather than omitting the key.
        /// </summary>
        [JsonProperty("limit")]
        public int Limit { get => _limit; set => _limit = value; }

        [JsonProperty("actions")]
        public List<Tag> Actions { get => _actions; set => _actions = value; }
    }

}

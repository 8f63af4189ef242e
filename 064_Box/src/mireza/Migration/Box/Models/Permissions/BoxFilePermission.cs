/*
 * Item permission model for files, adding the can_preview flag, which is false when absent.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Box.Models.Permissions
{
    public class BoxFilePermission : BoxItemPermission
    {
        private bool _can_preview;

        [JsonProperty(PropertyName = "can_preview")]
        public bool CanPreview
        {
            get { return _can_preview; }

            private set { _can_preview = value; }
        }
    }
}

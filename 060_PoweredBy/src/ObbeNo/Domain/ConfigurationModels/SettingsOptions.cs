/*
 * Holds a list of setting names to hide; the list starts empty.
 */
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
   public class SettingsOptions
    {
        public SettingsOptions()
        {
            // Starts empty rather than null, so names can be added without a null check.
            this.SettingsToHide = new List<string>();
        }

        public List<string> SettingsToHide { get; set; }
    }
}

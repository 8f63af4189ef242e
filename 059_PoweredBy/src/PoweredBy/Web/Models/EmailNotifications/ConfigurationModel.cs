/*
 * Pairs a Guid key with a string value, and is used here as a project configuration entry.
 */
using System;

namespace PoweredBy.Web.Models.EmailNotifications {
    public class ConfigurationModel {
        public ConfigurationModel() {
        }

        public Guid Key { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Plain record of a site's id, title, URL, description, language number and theme. Url stores
 * whatever string it is given, with no check on its form. Language is held as an int with no range
 * check.
 */
using System;

namespace mireza.Migration.Core
{
    public class SharePointSiteData
    {
        private Guid _id;
        private string _title;
        private string _relativeSiteUrl;
        private string _description;
        private int _language;
        private string _theme;

        public Guid Id { get => _id; set => _id = value; }
        public string Title { get => _title; set => _title = value; }
        public string Url { get => _relativeSiteUrl; set => _relativeSiteUrl = value; }
        public string Description { get => _description; set => _description = value; }
        public int Language { get => _language; set => _language = value; }
        public string Theme { get => _theme; set => _theme = value; }
    }
}

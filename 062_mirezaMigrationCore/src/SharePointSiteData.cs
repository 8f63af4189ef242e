/*
 * Plain record of a SharePoint site's identity and presentation: its Guid id, title, URL,
 * description, language number and theme name. Each property maps to one field with no validation.
 */
using System;

namespace mireza.Migration.Core
{
    public class SharePointSiteData
    {
        /// <summary>
        /// Guid.Empty until set.
        /// </summary>
        private Guid _id;
        private string _title;
        private string _url;
        private string _description;
        /// <summary>
        /// A plain integer that is 0 until set; this class does no lookup or range check on it.
        /// </summary>
        private int _language;
        private string _theme;        

        public SharePointSiteData()
        {
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }
    }
}

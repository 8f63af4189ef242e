/*
 * Supplies the project and configuration dropdown lists for the archive page.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace PoweredBy.Web.Models.Archive
{
    public class ArchivePageModel
    {
        public List<SelectListItem> Projects { get; set; }

        public List<SelectListItem> Configurations { get; set; }
    }
}

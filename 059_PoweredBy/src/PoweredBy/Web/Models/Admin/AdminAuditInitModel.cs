/*
 * Holds the dropdown option lists for customers, audit types and users, plus a date range from
 * DateFrom to DateTo.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace PoweredBy.Web.Models.Admin
{
    public class AdminAuditInitModel
    {
        public List<SelectListItem> Customers { get; set; }

        public List<SelectListItem> AuditTypes { get; set; }

        public List<SelectListItem> Users { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }
    }
}

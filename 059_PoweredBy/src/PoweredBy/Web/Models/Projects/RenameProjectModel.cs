/*
 * Carries a project Guid and a name string; nothing here validates either one.
 */
using System;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class RenameProjectModel
    {
        public RenameProjectModel() { }
        public Guid ProjectId { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Carries a customer id and a domain name for creating a project.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class CreateProjectModel
    {
        public Guid CustomerId { get; set; }

        public string Domain { get; set; }
    }
}

/*
 * Request body that pairs a list of integer ids with a single SendEmailOnComplete flag.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Controllers
{
    public class SendEmailOnCompleteModel
    {
        public List<int> Ids { get; set; }
        public bool SendEmailOnComplete { get; set; }
    }
}

/*
 * Pairs a ProjectConfigurationType value, held in Id, with a text string; it stores them and does
 * nothing else.
 */
using MelveVia.Grpc.DataAccess.PoweredByProtos;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectTypeModel
    {
        public ProjectTypeModel() { }
        public ProjectConfigurationType Id { get; set; }
        public string Text { get; set; }
    }
}

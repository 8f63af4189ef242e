/*
 * Holds a name and an integer value as one pair.
 */
namespace PoweredBy.Web.Models.Admin
{
    public class ActionTypeModel
    {
        public string Name { get; set; }

        public int Value { get; set; }
    }
}

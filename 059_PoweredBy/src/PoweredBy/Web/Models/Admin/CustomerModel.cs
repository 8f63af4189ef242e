/*
 * Holds a customer's Guid id with its name, email, address and phone as strings.
 */
using System;

namespace PoweredBy.Web.Models.Admin
{
    public class CustomerModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }
    }
}

/*
 * Ensures the configured admin login exists as an active PlatformAdmin user. CreateOrUpdateUser
 * looks the login up and inserts a new user when none is found; otherwise it only resets that
 * user's password to the configured value. A new user is attached to the customer named
 * AdminCustomer, matched case-insensitively. That customer is created first when absent, with the
 * admin login as its email.
 */
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Linq;

namespace PoweredBy.DataAccess
{
    public class UserCreator
    {
        private readonly ICustomerRepository _customerRepository;
        private readonly IUserRepository _userRepository;
        private readonly string _adminUser;
        private readonly string _adminPassword;
        private const string ADMIN_CUSTOMER_NAME = "AdminCustomer";

        public UserCreator(string adminUser, string adminPassword, ICustomerRepository customerRepository, IUserRepository userRepository)
        {
            _customerRepository = customerRepository;
            _userRepository = userRepository;
            _adminUser = adminUser;
            _adminPassword = adminPassword;
        }

        public void CreateOrUpdateUser()
        {
            var user = _userRepository.GetUserByLogin(_adminUser);
            // A returned user with an empty Login counts as missing, so a new user is inserted
            // rather than that record being updated.
            if (user == null || string.IsNullOrEmpty(user.Login))
            {
                CreateAdminUser();
            }
            else
            {
                UpdateUserPassword(user);
            }
        }

        private void CreateAdminUser()
        {
            var customerId = GetCustomerId();
            var user = new UserEntry
            {
                CustomerId = customerId,
                Login = _adminUser,
                Password = _adminPassword,
                IsActive = true,
                RoleId = UserRole.PlatformAdmin,
                FirstName = string.Empty,
                LastName = string.Empty,
            };

            _userRepository.Insert(user);
        }

        private void UpdateUserPassword(UserEntry user)
        {
            user.Password = _adminPassword;
            _userRepository.Update(user);
        }

        private Guid GetCustomerId()
        {
            // customer?.Name keeps null entries from throwing; a null name simply fails to match.
            var adminCustomer = _customerRepository.GetAll().FirstOrDefault(customer => string.Compare(customer?.Name, ADMIN_CUSTOMER_NAME, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (adminCustomer != null)
            {
                return adminCustomer.Id;
            }

            var customerEntry = new CustomerEntry
            {
                Id = Guid.NewGuid(),
                Name = ADMIN_CUSTOMER_NAME,
                Email = _adminUser,
                Address = null,
                Phone = null,
                CloudLoggingUrl = null,
            };

            _customerRepository.Insert(customerEntry);
            return customerEntry.Id;
        }
    }
}

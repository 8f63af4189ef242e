/*
 * Makes sure a web login exists for a given email in the product's PostgreSQL database, creating
 * an Admin user or resetting the password of an existing one. The constructor rewrites the
 * connection string with a 60-second timeout and pooling, and builds a customer repository with a
 * retry executor on that connection. CreateOrUpdateUser builds a short-lived host with ASP.NET
 * Core Identity over UserIdentityAppDbContext and looks the user up by email. It then either links
 * a new user to the shared admin customer and adds the Admin role, or replaces the password
 * through a generated reset token. Each failure is logged through the supplied delegate and then
 * thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Npgsql;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using mireza.Common;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Utilities
{
    public class WebUserCreator
    {
        public WebUserCreator(string connectionString, Action<LogLevel, string> logAction)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionString);
            _logAction = logAction ?? throw new ArgumentNullException(nameof(logAction));
            var connectionStringBuilder = new NpgsqlConnectionStringBuilder(connectionString);
            // Npgsql's Timeout is in seconds and bounds opening the connection, not running
            // commands.
            connectionStringBuilder.Timeout = 60;
            connectionStringBuilder.Pooling = true;
            _connectionFactory = new PostgreConnectionFactory(connectionStringBuilder.ConnectionString);

            var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(2, 5000, 10000));
            _customerRepository = new CustomerRepositoryPostgre(_connectionFactory, retryExecuter);
        }

        public async Task CreateOrUpdateUser(string email, string password)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(email);
            ArgumentException.ThrowIfNullOrWhiteSpace(password);

            _logAction(LogLevel.Standard, $"Check is user with email '{email}' already exists");

            // A fresh host and service provider are built on every call and disposed when the
            // method returns, so no Identity state survives between calls.
            var builder = Host.CreateApplicationBuilder();
            builder.Services.AddDbContext<UserIdentityAppDbContext>(opt =>
            {
                opt.UseNpgsql(_connectionFactory.ConnectionString);
            });

            builder.Services.AddIdentity<UserEntry, IdentityRole<Guid>>(config =>
            {
                // RequireConfirmedEmail set to false lets the created user sign in without
                // confirming the email address.
                config.SignIn.RequireConfirmedEmail = false;
            }).AddEntityFrameworkStores<UserIdentityAppDbContext>().AddDefaultTokenProviders();

            using var app = builder.Build();
            var userManager = app.Services.GetService<UserManager<UserEntry>>();
            _ = app.Services.GetService<RoleManager<IdentityRole<Guid>>>();
            var admin = await userManager.FindByEmailAsync(email);
            if (admin == null)
            {
                _logAction(LogLevel.Standard, $"User with email '{email}' not found - creating new one user");

                // The customer is looked up or inserted before CreateAsync runs, so a newly
                // inserted customer stays even if user creation fails.
                var customerId = GetCustomerId(email);
                // UserName is set to the email itself, and the other profile fields are empty
                // strings.
                var userToCreate = new UserEntry()
                {
                    CustomerId = customerId,
                    Email = email,
                    FirstName = string.Empty,
                    LastName = string.Empty,
                    PasswordResetRequired = false,
                    UserName = email,
                    PhoneNumber = string.Empty,
                    Address = string.Empty
                };

                var result = await userManager.CreateAsync(userToCreate, password);

                if (!result.Succeeded)
                {
                    _logAction(LogLevel.Error, string.Join(", ", result.Errors.Select(x => x.Description).ToList()));
                    throw new Exception("Error create web user");
                }

                var roleResult = await userManager.AddToRoleAsync(userToCreate, UserRole.Admin.ToString());

                if (!roleResult.Succeeded)
                {
                    _logAction(LogLevel.Error, string.Join(", ", roleResult.Errors.Select(x => x.Description).ToList()));
                    throw new Exception("Error assign role for user");
                }

                _logAction(LogLevel.Standard, $"User created");
            }
            else
            {
                _logAction(LogLevel.Standard, $"Reseting admin user password");

                // A reset token allows the password to be replaced without knowing the old one.
                // The new password still passes Identity's password validators.
                var token = await userManager.GeneratePasswordResetTokenAsync(admin);
                var result = await userManager.ResetPasswordAsync(admin, token, password);

                if (!result.Succeeded)
                {
                    _logAction(LogLevel.Error, string.Join(", ", result.Errors.Select(x => x.Description).ToList()));
                    throw new Exception("Error reset password for user");
                }

                _logAction(LogLevel.Standard, $"User password reseted");
            }
        }

        /// <summary>
        /// Matches the customer name case-insensitively, so an existing "admincustomer" is reused.
        /// Null entries give a null name, which never compares equal, so they are skipped. A new
        /// customer is inserted only when none matches.
        /// </summary>
        private Guid GetCustomerId(string adminUser)
        {
            var adminCustomer = _customerRepository.GetAll().FirstOrDefault(customer =>
                string.Compare(customer?.Name, ADMIN_CUSTOMER_NAME, StringComparison.InvariantCultureIgnoreCase) == 0);

            if (adminCustomer != null)
            {
                return adminCustomer.Id;
            }

            var createdCustomer = new CustomerEntry()
            {
                Id = Guid.NewGuid(),
                Name = ADMIN_CUSTOMER_NAME,
                Email = adminUser,
                Address = null,
                Phone = null,
                CloudLoggingUrl = null,
            };
            _customerRepository.Insert(createdCustomer);
            
            // The Id comes from the locally built entry, generated by Guid.NewGuid above.
            return createdCustomer.Id;
        }

        private const string ADMIN_CUSTOMER_NAME = "AdminCustomer";
        private readonly ICustomerRepository _customerRepository;
        private readonly IConnectionFactory _connectionFactory;

        private readonly Action<LogLevel, string> _logAction;
    }

    /// <summary>
    /// Identity context with Guid keys, registered in CreateOrUpdateUser's host.
    /// </summary>
    class UserIdentityAppDbContext : IdentityDbContext<UserEntry, IdentityRole<Guid>, Guid>
    {
        public UserIdentityAppDbContext(DbContextOptions<UserIdentityAppDbContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);

            // Users are mapped to the Users table rather than Identity's default table name.
            builder.Entity<UserEntry>().ToTable("Users");

            // Each refresh token belongs to one user, and deleting the user deletes its tokens.
            builder.Entity<RefreshToken>()
                .HasOne(u => u.User)
                .WithMany(r => r.RefreshTokens)
                .HasForeignKey(u => u.UserId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}

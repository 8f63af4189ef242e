using System.Collections.Concurrent;
using System.Reflection;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;
using CommonEmailNotificationType = PoweredBy.Common.Models.EmailNotificationType;

namespace PoweredBy.Domain
{
    /// <summary>
    /// The projects' e-mail notification templates, read from and written to the
    /// IEmailNotificationsRepository, each as the model of its type. A template read by id is kept
    /// until ReloadInCache or Update reads it again.
    /// </summary>
    public class EmailNotificationsManager : IEmailNotificationsManager
    {
        private readonly IEmailNotificationsRepository _repository;
        private readonly ConcurrentDictionary<int, EmailNotificationModel> _cache = new ConcurrentDictionary<int, EmailNotificationModel>();

        public EmailNotificationsManager(IEmailNotificationsRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>All templates, or those of one project.</summary>
        public List<EmailNotificationModel> Get(Guid? projectId = null)
        {
            return (_repository.Get(projectId) ?? new List<EmailNotificationEntry>())
                .Select(entry => (EmailNotificationModel)entry)
                .ToList();
        }

        /// <summary>One template; null when there is none with this id.</summary>
        public EmailNotificationModel Get(int id)
        {
            if (_cache.TryGetValue(id, out var model))
            {
                return model;
            }
            return Load(id);
        }

        public void Update(EmailNotificationModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            EmailNotificationEntry entry = model;
            _repository.Update(entry.Id, entry.Enable, entry.Subject, entry.Address, entry.Body, entry.Data, entry.LocalTimeZone);
            Load(entry.Id);
        }

        public void ReloadInCache(int id)
        {
            Load(id);
        }

        /// <summary>
        /// The placeholders a template of this type can hold (what the e-mail builder fills for
        /// it), each described by its localized name; the summaries only go into the body.
        /// </summary>
        public IReadOnlyCollection<EmailNotificationParameter> GetParameters(ILocalizationProvider localizationProvider, CommonEmailNotificationType emailNotificationType)
        {
            var parameters = new List<EmailNotificationParameter>
            {
                new EmailNotificationParameter(EmailNotificationParameterType.CurrentDateTime),
                new EmailNotificationParameter(EmailNotificationParameterType.MachineName),
                new EmailNotificationParameter(EmailNotificationParameterType.ProjectName)
            };

            switch (emailNotificationType)
            {
                case CommonEmailNotificationType.ScheduledEmailNotification:
                case CommonEmailNotificationType.ScheduledUserSummary:
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.ProjectSummary, true));
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.InProgressMigrationSummary, true));
                    break;
                case CommonEmailNotificationType.UserCompleted:
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.BatchName));
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.UsersSummary, true));
                    break;
                case CommonEmailNotificationType.UserFailed:
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.BatchName));
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.FailedUsersSummary, true));
                    break;
                case CommonEmailNotificationType.UserSummary:
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.BatchName));
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.MigrationSummary, true));
                    break;
                default:
                    parameters.Add(new EmailNotificationParameter(EmailNotificationParameterType.BatchName));
                    break;
            }

            foreach (var parameter in parameters)
            {
                var field = typeof(EmailNotificationParameterType).GetField(parameter.Name);
                var key = field?.GetCustomAttribute<LocalizationAttribute>()?.NameKey;
                parameter.Description = key == null ? parameter.Name : localizationProvider?.Get(key) ?? key;
            }

            return parameters;
        }

        private EmailNotificationModel Load(int id)
        {
            var entry = _repository.Get(id);
            if (entry == null)
            {
                _cache.TryRemove(id, out _);
                return null;
            }
            EmailNotificationModel model = entry;
            _cache[id] = model;
            return model;
        }
    }
}

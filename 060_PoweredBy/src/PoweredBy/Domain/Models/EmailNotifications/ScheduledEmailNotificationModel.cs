/*
 * Turns a stored email notification entry into a typed model holding weekly schedules, and writes
 * that data back as camel-case JSON. The implicit conversion deserializes entry.Data, replaces a
 * null result with a new data object, seeds one disabled schedule per weekday when the list is
 * null or empty, and sorts the schedules by day. SerializeData writes Data, or a new data object
 * when Data is null.
 */
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace PoweredBy.Domain.Models.EmailNotifications
{
    public class ScheduledEmailNotificationModel : EmailNotificationModel
    {
        public ScheduledEmailNotificationModel() { }

        public ScheduledEmailNotificationModel(EmailNotificationEntry entry)
            : base(entry) { }

        public static implicit operator ScheduledEmailNotificationModel(EmailNotificationEntry entry)
        {
            var data = DeserializeData<ScheduledEmailNotificationData>(entry.Data);

            if (data == null)
            {
                data = new ScheduledEmailNotificationData();
            }

            // Seeds seven disabled entries at 12 "Noon", Monday first. The sort below orders by
            // DayOfWeek's numeric value, where Sunday is 0, so the result runs Sunday, Monday, ...
            // Saturday.
            if (data.Schedules == null || data.Schedules.Count == 0)
            {
                data.Schedules = new List<ScheduledEmailNotificationData.Schedule>
                {
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Monday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Tuesday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Wednesday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Thursday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Friday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Saturday,
                    },
                    new ScheduledEmailNotificationData.Schedule()
                    {
                        Enable = false, Hour = new KeyValuePair<int, string>(12, "Noon"), Day = DayOfWeek.Sunday,
                    },
                };
            }

            // Sort by day
            data.Schedules = data.Schedules.OrderBy(x => x.Day).ToList();

            // The entry goes to the base constructor, and the normalized data is set afterwards
            // through the initializer.
            return new ScheduledEmailNotificationModel(entry)
            {
                Data = data
            };
        }

        protected override string SerializeData()
        {
            // With null Data the output carries GenerateMigrationReport false and an empty
            // schedules list, which come from the data class defaults.
            return JsonSerializer.Serialize(Data ?? new ScheduledEmailNotificationData(), SystemTextJsonOptions.CamelCase);
        }

        public ScheduledEmailNotificationData Data { get; set; }
    }
}

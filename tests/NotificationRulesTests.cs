/*
 * Calls Notifications with templates, schedules and IDs that each break one of its checks. Each
 * test asserts the exception type, parameter name and message that the check raises.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.InformationSecurity.ISRM.TaskManagment.Classes;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The checks that Notifications makes before it reaches the database.</summary>
    public class NotificationRulesTests
    {
        static NotificationContent Template(string name, string body)
        {
            return new NotificationContent { Name = name, Body = body, LastUpdatedBy = "Jane Doe" };
        }

        /// <summary>
        /// Fills in the schedule's ID, name, editor and creator, so only the part a test changes
        /// can fail.
        /// </summary>
        static NotificationSchedule Schedule(params Notification[] notifications)
        {
            return new NotificationSchedule
            {
                ID = 1, Name = "Weekly", LastUpdatedBy = "Jane Doe", CreatedBy = new User { ID = 1 },
                Notifications = new Collection<Notification>(notifications)
            };
        }

        [Fact]
        public void ATemplateNeedsANameAndABodyWithinItsRules()
        {
            // A null template names its parameter content, and an empty name raises
            // ArgumentNullException with parameter ContentName. Messages are matched with
            // StartsWith because ArgumentNullException appends the parameter name to its message.
            Assert.Equal("content", Assert.Throws<ArgumentNullException>(() => Notifications.AddNotificationContent(null)).ParamName);

            var noName = Assert.Throws<ArgumentNullException>(() => Notifications.AddNotificationContent(Template("", "body")));
            Assert.Equal("ContentName", noName.ParamName);
            Assert.StartsWith("The notification template needs a name.", noName.Message);

            var noBody = Assert.Throws<ArgumentNullException>(() => Notifications.UpdateNotificationContent(Template("Reminder", null)));
            Assert.StartsWith("The notification template needs a body.", noBody.Message);

            // A 101-character name is refused with an ArgumentException carrying a general
            // message, not with a null-argument exception.
            var tooLong = Assert.Throws<ArgumentException>(() => Notifications.AddNotificationContent(Template(new string('n', 101), "body")));
            Assert.Equal("The notification template holds data that is not valid.", tooLong.Message);
        }

        [Fact]
        public void AScheduleNeedsNotificationsThatKeepTheirRules()
        {
            // An empty notification list is treated as a missing argument.
            var empty = Assert.Throws<ArgumentNullException>(() => Notifications.AddNotificationSchedule(Schedule()));
            Assert.StartsWith("The notification schedule needs at least one notification.", empty.Message);

            // The one notification keeps the list from being empty, so the 101-character name is
            // what fails.
            var badName = Schedule(new Notification());
            badName.Name = new string('s', 101);
            Assert.Equal("The notification schedule holds data that is not valid.",
                Assert.Throws<ArgumentException>(() => Notifications.UpdateNotificationSchedule(badName)).Message);

            // An empty subject on a notification fails with a message different from the one for a
            // bad schedule field.
            var noSubject = Schedule(new Notification { Subject = "", LastUpdatedBy = "Jane Doe" });
            Assert.Equal("Notification Schedule contains invalid data.",
                Assert.Throws<ArgumentException>(() => Notifications.UpdateNotificationSchedule(noSubject)).Message);
        }

        [Fact]
        public void DeletesAndTheDefaultNeedAPositiveID()
        {
            // Zero and negative IDs are both refused, as ArgumentNullException naming the ID
            // parameter.
            Assert.Equal("contentID", Assert.Throws<ArgumentNullException>(() => Notifications.DeleteNotificationContent(0, 1)).ParamName);
            Assert.Equal("notificationScheduleID", Assert.Throws<ArgumentNullException>(() => Notifications.DeleteNotificationSchedule(-1, 1)).ParamName);
            Assert.Equal("notificationScheduleID", Assert.Throws<ArgumentNullException>(() => Notifications.SetDefaultNotificationSchedule(0, "Jane Doe", 1)).ParamName);
        }
    }
}

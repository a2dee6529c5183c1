/*
 * Runs the Notifications and Tasks calls against the ISRM database. Templates and schedules are
 * added, read back, changed and deleted, then the queries that process notifications are checked
 * against tasks inserted through Database. Each test creates its own uniquely named templates,
 * schedules and persons, so it does not rely on another test's rows. The helpers build fully
 * filled notifications and schedules so read-backs can compare every field.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.InformationSecurity.ISRM.TaskManagment.Classes;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Notifications and Tasks against the ISRM database, through the SQL Server stand-in.</summary>
    public class NotificationsDatabaseTests
    {
        /// <summary>
        /// Returns the new template's ID. The body carries the placeholders $TaskOwner$ and
        /// $TasksSummaryTable$, and IsHtml is true unless the caller passes otherwise.
        /// </summary>
        static int AddTemplate(string name, bool isHtml = true)
        {
            return Notifications.AddNotificationContent(new NotificationContent
            {
                Name = name, Body = "<p>Dear $TaskOwner$,</p>$TasksSummaryTable$", IsHtml = isHtml, LastUpdatedBy = "Jane Doe", PersonID = 1
            });
        }

        internal static Notification NewNotification(int contentID, string subject, string address, FrequencyType frequencyType)
        {
            // Every field gets a non-default value, so the read-back shows each one survived the
            // round trip. For example, DayOfWeek holds Monday and Friday together as flags,
            // DayOfMonth is 15 and Occurances is 3.
            var notification = new Notification
            {
                Subject = subject, NotificationContent = new NotificationContent { ID = contentID }, IsRecurring = true,
                FrequencyType = frequencyType, Frequency = 1, DayOfWeek = DaysOfWeek.Monday | DaysOfWeek.Friday, DayOfMonth = 15,
                IsBeforeDueDate = true, Occurances = 3, LastUpdatedBy = "Jane Doe",
                Recipients = new Collection<NotificationRecipient>()
            };
            notification.Recipients.Add(new NotificationRecipient { Address = address, LastUpdatedBy = "Jane Doe" });
            return notification;
        }

        internal static NotificationSchedule NewSchedule(int personID, params Notification[] notifications)
        {
            return new NotificationSchedule
            {
                Name = Database.Unique("Schedule"), LastUpdatedBy = "Jane Doe", CreatedBy = new User { ID = personID },
                Notifications = new Collection<Notification>(notifications)
            };
        }

        [Fact]
        public void TemplatesAreAddedListedUpdatedAndDeleted()
        {
            string name = Database.Unique("Reminder");
            int id = AddTemplate(name);

            // A template that no notification uses reports a count of 0.
            NotificationContent listed = Notifications.GetNotificationContents().Single(c => c.ID == id);
            Assert.Equal(name, listed.Name);
            Assert.True(listed.IsHtml);
            Assert.Equal("Jane Doe", listed.LastUpdatedBy);
            Assert.Equal(0, listed.NotificationsCount);

            listed.Name = name + " renamed";
            listed.IsHtml = false;
            // Update writes the changed name and HTML flag back under the same ID.
            Notifications.UpdateNotificationContent(listed);
            NotificationContent updated = Notifications.GetNotificationContents().Single(c => c.ID == id);
            Assert.Equal(name + " renamed", updated.Name);
            Assert.False(updated.IsHtml);

            Notifications.DeleteNotificationContent(id, 1);
            Assert.DoesNotContain(Notifications.GetNotificationContents(), c => c.ID == id);
        }

        [Fact]
        public void AScheduleIsAddedReadBackUpdatedMadeDefaultAndDeleted()
        {
            int person = Database.AddPerson("Jane Doe", "jane@example.com");
            int template = AddTemplate(Database.Unique("Schedule template"));
            NotificationSchedule schedule = NewSchedule(person,
                NewNotification(template, "Daily tasks", "$TaskOwner$", FrequencyType.Daily),
                NewNotification(template, "Monthly tasks", "lead@example.com", FrequencyType.Monthly));
            // The new schedule is not the default and has no tasks yet. CreatedBy comes back with
            // the person's name filled in from the person row.
            int id = Notifications.AddNotificationSchedule(schedule);

            NotificationSchedule read = Notifications.GetNotificationSchedule(id);
            Assert.Equal(schedule.Name, read.Name);
            Assert.False(read.IsDefault);
            Assert.Equal(person, read.CreatedBy.ID);
            Assert.Equal("Jane Doe", read.CreatedBy.Name);
            Assert.Equal(0, read.TaskCount);
            Assert.Equal(2, read.Notifications.Count);
            Notification monthly = read.Notifications.Single(n => n.Subject == "Monthly tasks");
            Assert.Equal(FrequencyType.Monthly, monthly.FrequencyType);
            Assert.Equal(template, monthly.NotificationContent.ID);
            Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Friday, monthly.DayOfWeek);
            Assert.Equal(15, monthly.DayOfMonth);
            Assert.True(monthly.IsRecurring && monthly.IsBeforeDueDate);
            Assert.Equal(3, monthly.Occurances);
            Assert.Equal("lead@example.com", monthly.Recipients.Single().Address);
            Assert.Equal(FrequencyType.Daily, read.Notifications.Single(n => n.Subject == "Daily tasks").FrequencyType);

            Assert.Contains(Notifications.GetNotificationSchedules(), s => s.ID == id);
            // Filtering by the creator's person ID returns exactly this schedule, since that
            // person was created in this test.
            Assert.Equal(new[] { id }, Notifications.GetNotificationSchedules(person).Select(s => s.ID));

            read.Name += " renamed";
            // The update is given a creator that holds only the person ID, as the add was.
            read.CreatedBy = new User { ID = person };
            // Removing a notification from the list and then updating deletes it from the
            // schedule, leaving only the daily one.
            read.Notifications.Remove(monthly);
            Notifications.UpdateNotificationSchedule(read);
            NotificationSchedule updated = Notifications.GetNotificationSchedule(id);
            Assert.Equal(read.Name, updated.Name);
            Assert.Equal("Daily tasks", updated.Notifications.Single().Subject);

            // Setting the default makes this schedule the one GetDefaultNotificationSchedule
            // returns. After the delete, reading the schedule back gives null.
            Notifications.SetDefaultNotificationSchedule(id, "Jane Doe", person);
            Assert.Equal(id, Notifications.GetDefaultNotificationSchedule());
            Assert.True(Notifications.GetNotificationSchedule(id).IsDefault);

            Notifications.DeleteNotificationSchedule(id, person);
            Assert.Null(Notifications.GetNotificationSchedule(id));
        }

        [Fact]
        public void TheProcessingQueriesFindAssignedNotificationsTheirUsersContentsAndTasks()
        {
            int jane = Database.AddPerson("Jane Doe", "jane@example.com");
            int alex = Database.AddPerson("Alex Smith", "alex@example.com");
            int template = AddTemplate(Database.Unique("Processing template"));
            NotificationSchedule schedule = NewSchedule(jane, NewNotification(template, "Your tasks", "$TaskOwner$", FrequencyType.Weekly));
            int scheduleID = Notifications.AddNotificationSchedule(schedule);
            // AddNotificationSchedule writes the new notification IDs back into the objects it was
            // given, which is how this ID is found.
            int notificationID = schedule.Notifications[0].ID;
            // The first person's two tasks are inserted latest due date first, so the ordered
            // result later proves sorting by due date. The third task belongs to the second
            // person.
            Database.AddTask("Review access", new DateTime(2027, 1, 20), jane, scheduleID);
            Database.AddTask("Patch servers", new DateTime(2027, 1, 10), jane, scheduleID);
            Database.AddTask("Train staff", new DateTime(2027, 2, 1), alex, scheduleID);

            Notification assigned = Notifications.GetAssignedNotifications().Single(n => n.ID == notificationID);
            Assert.Equal(FrequencyType.Weekly, assigned.FrequencyType);
            // A notification that has never been processed reports a fixed initial date until
            // AddProcesssedNotification records one. All three tasks count toward the schedule.
            Assert.Equal(new DateTime(1900, 1, 1), assigned.LastProcessedDate);
            Assert.Equal(3, Notifications.GetNotificationSchedule(scheduleID).TaskCount);

            // The ID list is passed as comma-terminated text. The result maps each person with a
            // task on the schedule to the notification IDs that reach them.
            var users = Notifications.GetNotificationsUsers(notificationID + ",");
            Assert.Equal(new[] { jane, alex }.OrderBy(k => k), users.Keys.OrderBy(k => k));
            Assert.Equal(new[] { notificationID }, users[jane]);

            // The unique contents are the one template the notification uses, and the recipient
            // address $TaskOwner$ is stored as given.
            Assert.Equal(template, Notifications.GetUniqueNotificationContents(notificationID + ",").Single().ID);
            Notification notification = Notifications.GetNotification(notificationID);
            Assert.Equal("Your tasks", notification.Subject);
            Assert.Equal("$TaskOwner$", notification.Recipients[0].Address);

            Assert.Equal("jane@example.com", Tasks.GetUser(jane).EmailAddress);
            // Only the first person's tasks come back, ordered by due date rather than by
            // insertion, with Owner set to the person's full name.
            var tasks = Tasks.GetTasksByNotification(jane, notificationID + ",");
            Assert.Equal(new[] { "Patch servers", "Review access" }, tasks.Select(t => t.Title));
            Assert.Equal("Jane Doe", tasks[0].Owner);

            DateTime processed = new DateTime(2026, 12, 1, 7, 30, 0);
            // The recorded time is read back exactly, including its hour and minutes.
            Notifications.AddProcesssedNotification(notificationID, processed);
            Assert.Equal(processed, Notifications.GetAssignedNotifications().Single(n => n.ID == notificationID).LastProcessedDate);
        }

        [Fact]
        public void DatabaseRefusalsComeBackAsTheirMessagesAndRollBack()
        {
            string name = Database.Unique("Duplicate");
            int template = AddTemplate(name);
            // A second add with the same name is refused as an ArgumentException carrying the
            // database's duplicate-name message.
            Assert.Equal("A notification template with this name already exists.",
                Assert.Throws<ArgumentException>(() => AddTemplate(name)).Message);

            int person = Database.AddPerson("Jane Doe", "jane@example.com");
            int scheduleID = Notifications.AddNotificationSchedule(NewSchedule(person, NewNotification(template, "Uses it", "a@example.com", FrequencyType.Daily)));
            // A template that one of the schedule's notifications uses cannot be deleted.
            Assert.Equal("The notification template is used by a notification and cannot be deleted.",
                Assert.Throws<ArgumentException>(() => Notifications.DeleteNotificationContent(template, person)).Message);

            // A null recipient address makes the database raise a SqlException partway through the
            // add. No schedule with that name may remain afterwards, so the schedule row inserted
            // earlier in the add is rolled back.
            NotificationSchedule failing = NewSchedule(person, NewNotification(template, "Fails", null, FrequencyType.Daily));
            Assert.Throws<SqlException>(() => Notifications.AddNotificationSchedule(failing));
            Assert.DoesNotContain(Notifications.GetNotificationSchedules(), s => s.Name == failing.Name);

            // An ID far beyond the one just created matches no schedule, and setting it as default
            // reports the schedule not found.
            Assert.Equal("The notification schedule was not found.",
                Assert.Throws<ArgumentException>(() => Notifications.SetDefaultNotificationSchedule(scheduleID + 100000, "Jane Doe", person)).Message);
        }
    }
}

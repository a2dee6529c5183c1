/*
 * Drives the notifications service against the test database and a mail folder. Each test builds
 * data with Assign, then runs one processing pass or a validation through a ServiceBuild created
 * in a separate application domain. It then checks the mail files, the trace log and the processed
 * dates. BuildNow copies the service's config to a temp folder, sets its build time to the current
 * minute and points its log at a temp file, so that log can be read back. InService creates the
 * domain before each use and unloads it after, so each pass starts from the config it is given.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Microsoft.InformationSecurity.ISRM.TaskManagment.Classes;
using Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService;
using Notification = Microsoft.InformationSecurity.ISRM.TaskManagment.Classes.Notification;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Runs one build of the notifications service in its own domain, as its folder and config set it up.</summary>
    public class ServiceBuild : MarshalByRefObject
    {
        /// <summary>
        /// Calls the service's private static ProcessNotifications by reflection with no arguments,
        /// which runs one processing pass inside this object's domain; if that name stops matching,
        /// GetMethod returns null and the Invoke call throws.
        /// </summary>
        public void Run()
        {
            typeof(ServiceManager).GetMethod("ProcessNotifications", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// Builds a notification with a fixed non-empty body and the given subject and recipients,
        /// and returns the processor's verdict; calling with no recipients leaves To empty.
        /// </summary>
        public bool Validate(string subject, params string[] to)
        {
            var notification = new EmailNotification { Subject = subject, Body = "<p>Open tasks</p>" };
            notification.To.AddRange(to);
            return new EmailNotificationProcessor().Validate(notification);
        }
    }

    public class NotificationsServiceTests
    {
        /// <summary>
        /// The service's Debug output folder under the repository root, used both as the domain's
        /// base and as the source of its shipped config; it ends in a slash, so file names are
        /// appended by plain concatenation.
        /// </summary>
        static readonly string ServiceFolder = Run.Part("Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService/bin/Debug/");

        /// <summary>Runs a build at this minute with the service's config and returns what it logged.</summary>
        static string BuildNow()
        {
            string folder = Run.TempFolder(), config = Path.Combine(folder, "NotificationsService.exe.config"), log = Path.Combine(folder, "service.log");
            // From second 50 on, waits 11 seconds so the run starts in the next minute and the
            // HH:mm written below still matches the clock during the pass; e.g. at 10:14:52 it
            // wakes at 10:15:03 and writes 10:15.
            if (DateTime.Now.Second >= 50) Thread.Sleep(11000);
            XDocument xml = XDocument.Load(ServiceFolder + "NotificationsService.exe.config");
            xml.Descendants("add").Single(a => (string)a.Attribute("key") == "notificationsBuildTime").SetAttributeValue("value", DateTime.Now.ToString("HH:mm"));
            // Points the flat-file trace listener at this run's own log, so the returned text
            // holds only what this pass logged.
            xml.Descendants("add").Single(a => (string)a.Attribute("name") == "FlatFile TraceListener").SetAttributeValue("fileName", log);
            xml.Save(config);

            InService(config, service => service.Run());
            return File.ReadAllText(log);
        }

        /// <summary>Hands a ServiceBuild in a domain of the service's folder with the given config to use.</summary>
        static void InService(string config, Action<ServiceBuild> use)
        {
            // ApplicationBase makes the domain load the service's assemblies from its output
            // folder, and ConfigurationFile makes its configuration reads use the given file
            // instead of the test's own.
            AppDomain domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = ServiceFolder, ConfigurationFile = config });
            try
            {
                // Created inside the new domain from the test assembly's path; ServiceBuild
                // derives from MarshalByRefObject, so the caller gets a proxy and each call runs
                // in that domain.
                use((ServiceBuild)domain.CreateInstanceFromAndUnwrap(typeof(ServiceBuild).Assembly.Location, typeof(ServiceBuild).FullName));
            }
            finally
            {
                // Unloaded in finally, so a failing assertion inside use still releases the domain
                // and the service assemblies it loaded.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>A person with tasks on a new schedule of one notification, which was last sent at lastProcessed.</summary>
        static (int person, Notification notification) Assign(string recipient, FrequencyType frequencyType, DaysOfWeek days, int dayOfMonth, DateTime? lastProcessed)
        {
            string name = Database.Unique("Owner");
            // The address is the unique name with spaces turned into dots, at example.com.
            int person = Database.AddPerson(name, name.Replace(" ", ".") + "@example.com");
            // A new HTML template per call; its body carries the $TaskOwner$ and
            // $TasksSummaryTable$ placeholders that the mailed body is checked against.
            int template = Notifications.AddNotificationContent(new NotificationContent
            {
                Name = Database.Unique("Template"), Body = "<p>Dear $TaskOwner$,</p>$TasksSummaryTable$", IsHtml = true, LastUpdatedBy = "Jane Doe"
            });
            Notification notification = NotificationsDatabaseTests.NewNotification(template, Database.Unique("Tasks of"), recipient, frequencyType);
            notification.DayOfWeek = days;
            notification.DayOfMonth = dayOfMonth;
            int schedule = Notifications.AddNotificationSchedule(NotificationsDatabaseTests.NewSchedule(person, notification));
            // One task, due in three days, on the new schedule, so the notification has a task to
            // list.
            Database.AddTask(Database.Unique("Review"), DateTime.Today.AddDays(3), person, schedule);
            // With no value, no processed record is written, so the notification counts as never
            // sent.
            if (lastProcessed.HasValue)
                Notifications.AddProcesssedNotification(notification.ID, lastProcessed.Value);
            return (person, notification);
        }

        static DaysOfWeek Today
        {
            // Turns DayOfWeek into a single bit: Sunday (0) gives 1, Wednesday (3) gives 8,
            // Saturday (6) gives 64.
            get { return (DaysOfWeek)(1 << (int)DateTime.Today.DayOfWeek); }
        }

        static DateTime LastProcessed(Notification notification)
        {
            // Single throws unless exactly one assigned notification has this ID.
            return Notifications.GetAssignedNotifications().Single(n => n.ID == notification.ID).LastProcessedDate;
        }

        /// <summary>The mail the SMTP server took with this subject: its recipient and body, or null.</summary>
        static (string to, string body)? Mail(string subject)
        {
            // Reads every message file delivered into the run's mail folder; the first file with a
            // matching subject wins.
            foreach (string file in Directory.GetFiles(Run.Part(".run/mail/new")))
            {
                // Normalizes line endings, then splits once at the first blank line: headers
                // before it, and the whole body after it even if the body holds blank lines of its
                // own.
                string[] parts = File.ReadAllText(file).Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
                string[] headers = parts[0].Split('\n');
                // Matches a whole header line, so a subject that only begins with the given one
                // does not match.
                if (headers.Contains("Subject: " + subject))
                    return (headers.Single(h => h.StartsWith("To: ")).Substring(4), parts[1]);
            }
            return null;
        }

        [Fact]
        public void DueNotificationsAreMailedFromTheTemplateAndRecordedAsProcessed()
        {
            // Never processed, so due.
            var due = Assign("$TaskOwner$", FrequencyType.Daily, 0, 0, null);
            // Processed five minutes ago, so not due again today.
            var sentToday = Assign("$TaskOwner$", FrequencyType.Daily, 0, 0, DateTime.Now.AddMinutes(-5));
            // Last sent 30 seconds less than a day before now, yet it is expected to be mailed
            // below, so yesterday's record counts even when under 24 hours have passed.
            var sentYesterdayLaterInTheMinute = Assign("$TaskOwner$", FrequencyType.Daily, 0, 0, DateTime.Now.AddDays(-1).AddSeconds(30));

            string log = BuildNow();

            User owner = Tasks.GetUser(due.person);
            var mail = Mail(due.notification.Subject).Value;
            Assert.Equal(owner.EmailAddress, mail.to);
            // The greeting, with $TaskOwner$ replaced by the owner's name, is followed directly by
            // the table that replaces $TasksSummaryTable$.
            Assert.Contains("<p>Dear " + owner.Name + ",</p><table", mail.body);
            // GetTasksByNotification takes the notification ID followed by a comma; the first
            // task's title must appear as a table cell.
            Assert.Contains("<td>" + Tasks.GetTasksByNotification(due.person, due.notification.ID + ",")[0].Title + "</td>", mail.body);
            Assert.Contains("This message was sent by the ISRM notifications service.", mail.body);
            Assert.Contains("Notification # " + due.notification.ID + " has been flagged for processing", log);
            // The pass records today as the notification's last processed date.
            Assert.Equal(DateTime.Today, LastProcessed(due.notification).Date);
            Assert.NotNull(Mail(sentYesterdayLaterInTheMinute.notification.Subject));

            Assert.Null(Mail(sentToday.notification.Subject));
            // The notification that is not due must not even be flagged in the log.
            Assert.DoesNotContain("Notification # " + sentToday.notification.ID + " has", log);
        }

        [Fact]
        public void WeeklyAndMonthlyNotificationsAreDueAfterWholePeriodsOnTheirDay()
        {
            // A weekday other than today: Monday, or Tuesday when today is Monday.
            DaysOfWeek otherDay = Today == DaysOfWeek.Monday ? DaysOfWeek.Tuesday : DaysOfWeek.Monday;
            // Due: today is among its days and eight days have passed; its fixed recipient
            // replaces the owner's address.
            var weekly = Assign("lead@example.com", FrequencyType.Weekly, Today | otherDay, 0, DateTime.Today.AddDays(-8));
            // Sent seven days less 30 seconds ago, and still expected to be mailed, like the daily
            // case above.
            var weeklyLaterInTheMinute = Assign("$TaskOwner$", FrequencyType.Weekly, Today, 0, DateTime.Now.AddDays(-7).AddSeconds(30));
            // Not due: only six days since the last send.
            var weeklyTooSoon = Assign("$TaskOwner$", FrequencyType.Weekly, Today, 0, DateTime.Today.AddDays(-6));
            // Not due: eight days have passed, but today is not among its days.
            var weeklyOtherDay = Assign("$TaskOwner$", FrequencyType.Weekly, otherDay, 0, DateTime.Today.AddDays(-8));
            // Due: set to today's day of the month and last sent a month ago.
            var monthly = Assign("$TaskOwner$", FrequencyType.Monthly, 0, DateTime.Today.Day, DateTime.Today.AddMonths(-1));
            // Not due: already sent today.
            var monthlyTooSoon = Assign("$TaskOwner$", FrequencyType.Monthly, 0, DateTime.Today.Day, DateTime.Today);
            // Not due: set to tomorrow's day of the month, which is 1 on a month's last day.
            var monthlyOtherDay = Assign("$TaskOwner$", FrequencyType.Monthly, 0, DateTime.Today.AddDays(1).Day, DateTime.Today.AddMonths(-2));

            // Taken before the pass, so the records of notifications that are not due can be shown
            // to be untouched by it.
            DateTime before = DateTime.Now;
            BuildNow();

            Assert.Equal("lead@example.com", Mail(weekly.notification.Subject).Value.to);
            Assert.NotNull(Mail(monthly.notification.Subject));
            Assert.NotNull(Mail(weeklyLaterInTheMinute.notification.Subject));
            foreach (var notDue in new[] { weeklyTooSoon, weeklyOtherDay, monthlyTooSoon, monthlyOtherDay })
            {
                Assert.Null(Mail(notDue.notification.Subject));
                // Each skipped notification keeps a last processed date from before the run.
                Assert.True(LastProcessed(notDue.notification) < before.AddSeconds(-1));
            }
        }

        [Fact]
        public void AMailIsValidOnlyWithABodyASubjectUnder255AndWellFormedRecipients()
        {
            // Uses the shipped config unchanged, as no build time or log needs setting here.
            InService(ServiceFolder + "NotificationsService.exe.config", service =>
            {
                Assert.True(service.Validate("Your open tasks", "jane@example.com"));
                // No recipients.
                Assert.False(service.Validate("Your open tasks"));
                // A subject of exactly 255 characters is already rejected.
                Assert.False(service.Validate(new string('x', 255), "jane@example.com"));
                // One recipient is not in address form, and that fails the whole mail.
                Assert.False(service.Validate("Your open tasks", "jane@example.com", "Jane Doe"));
            });
        }

        [Fact]
        public void TheInstallerRewritesTheConfigAndUninstallReadsTheServiceNameBack()
        {
            // A slash is appended so the config path can be built by concatenation; the same value
            // goes in as INSTALLDIR.
            string folder = Run.TempFolder() + "/", config = folder + "NotificationsService.exe.config";
            // The installer edits this copy and leaves the built config as BuildNow and the
            // validation test read it.
            File.Copy(ServiceFolder + "NotificationsService.exe.config", config);
            // Mono's InstallContext lowercases the values it is given, so they are lowercase here.
            var installer = new NotificationsServiceInstaller();
            installer.Context = new InstallContext(null, new[]
            {
                "SERVICE_NAME=isrm-notifications-2", "INSTALLDIR=" + folder, "NOT_BUILD_TIME=06:45", "SMTP_SERVER=mail.example.com",
                "FROM_EMAIL=isrm@example.com", "DBCONN=data source=db.example.com;initial catalog=isrm", "SERVICE_LOG_FILENAME=/var/log/isrm.log"
            });
            // Install rewrites the config in INSTALLDIR from the context's parameters: the build
            // time, SMTP server, sender, service name, connection string and log file are checked
            // below.
            installer.Install(new Hashtable());

            XDocument xml = XDocument.Load(config);
            // Reads the value of the add element with this key; Single throws if the key is
            // missing or repeated.
            Func<string, string> setting = key => (string)xml.Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value");
            Assert.Equal("06:45", setting("notificationsBuildTime"));
            Assert.Equal("mail.example.com", setting("smtpServer"));
            Assert.Equal("isrm@example.com", setting("fromEmailAddress"));
            Assert.Equal("isrm-notifications-2", setting("serviceName"));
            Assert.Equal("data source=db.example.com;initial catalog=isrm", (string)xml.Descendants("add").Single(a => (string)a.Attribute("name") == "ISRMDB").Attribute("connectionString"));
            Assert.Equal("/var/log/isrm.log", (string)xml.Descendants("add").Single(a => (string)a.Attribute("name") == "FlatFile TraceListener").Attribute("fileName"));

            var uninstaller = new NotificationsServiceInstaller();
            // Only INSTALLDIR is given, so the service name asserted below has to come from the
            // config that Install wrote.
            uninstaller.Context = new InstallContext(null, new[] { "INSTALLDIR=" + folder });
            uninstaller.Uninstall(null);
            // Uninstall sets the first child installer's ServiceName from that config.
            Assert.Equal("isrm-notifications-2", ((ServiceInstaller)uninstaller.Installers[0]).ServiceName);
        }
    }
}

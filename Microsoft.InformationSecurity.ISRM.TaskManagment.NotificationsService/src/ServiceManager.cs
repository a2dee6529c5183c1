/*
 * Drives the notification run: a one-minute timer started by InitService calls
 * ProcessNotifications, which acts only on a tick whose hour and minute match the configured build
 * time. The run loads assigned notifications, flags the due ones and groups them by user. For each
 * unique content it builds one mail body from a template plus XSL renderings of the user's tasks,
 * then hands the mail to the processor type named in configuration. Afterwards every distinct
 * notification ID returned for the users is recorded as processed at the run's timestamp. The
 * static timer is the only shared state; TerminateService nulls it so that a running tick will not
 * restart it.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Timers;
using System.Xml;
using System.Text;
using System.Xml.Xsl;
using System.IO;
using System.Xml.Serialization;
using Microsoft.InformationSecurity.ISRM.TaskManagment.Classes;
using System.Collections.Generic;
using System.Net.Mail;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  internal static class ServiceManager
  {
    /// <summary>
    /// Null after TerminateService; the Elapsed handler compares against this field to decide
    /// whether to restart.
    /// </summary>
    static Timer serviceTimer;

    public static void InitService()
    {
      Logger.Write("Starting the service");

      Logger.Write("Initializing service timer");

      serviceTimer = new Timer();
      serviceTimer.Elapsed += new ElapsedEventHandler(serviceTimer_Elapsed);
      serviceTimer.Interval = 60000; //60 seconds
      // The first tick comes one interval after enabling; from then on, each tick stops and
      // restarts the timer itself.
      serviceTimer.Enabled = true;
    }

    private static void serviceTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // Stopped during processing, so a slow run cannot overlap the next tick; restarted even
      // after an exception, unless the service was stopped meanwhile.
      ((Timer)sender).Stop();

      try
      {
        ServiceManager.ProcessNotifications();
      }
      catch (Exception ex)
      {
        Logger.Write(ex.ToString());
      }

      // Locks the same timer object that TerminateService locks, so the null check and the restart
      // cannot interleave with stopping.
      lock (sender)
      {
        if (serviceTimer == sender) serviceTimer.Start();
      }
    }

    public static void TerminateService()
    {
      Logger.Write("Stopping the service timer");

      // Requires InitService to have run first, because serviceTimer must be non-null to be
      // locked.
      lock (serviceTimer)
      {
        serviceTimer.Stop();
        serviceTimer.Enabled = false;
        // Clearing the field is what the Elapsed handler checks; a tick already in progress
        // finishes but does not restart.
        serviceTimer = null;
      }

      Logger.Write("Terminating the service");
    }

    private static void ProcessNotifications()
    {
      Logger.Write("Checking the current hours and minutes with the configuration hours and minutes to buid notifications");

      DateTime now = DateTime.Now;

      // Only hour and minute are compared: a build time of 07:30:00 matches any tick from 07:30:00
      // to 07:30:59, and seconds are ignored.
      if (now.TimeOfDay.Hours == ServiceConfiguration.NotificationsBuildTime.Hours &&
        now.TimeOfDay.Minutes == ServiceConfiguration.NotificationsBuildTime.Minutes)
      {
        // A comma-separated list with a trailing comma, e.g. IDs 4 and 9 give "4,9,"; each user's
        // IDs are passed below in the same format.
        string notificationIDs = "";

        Logger.Write("Retrieving all notifications from database");

        var notifications = Notifications.GetAssignedNotifications();

        foreach (var n in notifications)
        {
          // Non-recurring notifications are always due; recurring ones are due only if their
          // frequency rule below holds. IsDueForProcessing is only ever set to true here.
          if (n.IsRecurring)
          {
            switch (n.FrequencyType)
            {
              case FrequencyType.Daily:
                // Calendar days since the last run, whatever the time of day; with Frequency 2, a
                // notification last run the day before yesterday is due.
                if ((now.Date.Subtract(n.LastProcessedDate.Date).Days) >= n.Frequency)
                {
                  n.IsDueForProcessing = true;
                }
                break;
              // Example: with Frequency 1 and a last run 9 days ago, 9 / 7 = 1 whole week, so the
              // notification is due if today's flag is set.
              case FrequencyType.Weekly:
                // Whole weeks of calendar days since the last run, and the bit for today must be set
                // in the DayOfWeek flags.
                if ((now.Date.Subtract(n.LastProcessedDate.Date).Days / 7) >= n.Frequency && (n.DayOfWeek & FromDayOfWeekToDaysOfWeek(now.DayOfWeek)) == FromDayOfWeekToDaysOfWeek(now.DayOfWeek))
                {
                  n.IsDueForProcessing = true;
                }
                break;
              case FrequencyType.Monthly:
                // Counts calendar months crossed and ignores days: a last run in November with now
                // in January of the next year gives 1*12 + 1 - 11 = 2. Today's day of month must
                // also equal DayOfMonth, so a DayOfMonth larger than a month's length never
                // matches in that month.
                if (((now.Year - n.LastProcessedDate.Year) * 12 + now.Month - n.LastProcessedDate.Month) >= n.Frequency && n.DayOfMonth == now.Day)
                {
                  n.IsDueForProcessing = true;
                }
                break;
              // Unknown frequency types are never due.
              default:
                break;
            }
          }
          else
          {
            n.IsDueForProcessing = true;
          }

          if (n.IsDueForProcessing)
          {
            Logger.Write("Notification # " + n.ID.ToString() + " has been flagged for processing");

            notificationIDs += n.ID.ToString() + ",";
          }
        }

        // An empty string means nothing was due, so no further database calls, mails or processed
        // records happen.
        if (notificationIDs != "")
        {
          // Maps each user ID to the notification IDs, from those passed in, that apply to that
          // user.
          Dictionary<int, List<int>> notificationUsers = Notifications.GetNotificationsUsers(notificationIDs);

          foreach (int key in notificationUsers.Keys)
          {
            User user = Tasks.GetUser(key);

            string[] userNotificationIDs = Array.ConvertAll<int, string>(notificationUsers[key].ToArray(), Convert.ToString);

            // Tasks are loaded once per user and shared by all of that user's mail bodies.
            var tasks = Tasks.GetTasksByNotification(key, string.Join(",", userNotificationIDs) + ",");

            Logger.Write(tasks.Count.ToString() + " Tasks have been found for the user " + key.ToString());

            Classes.Notification notification = null;

            // The subject and recipient of every mail to this user come only from the user's first
            // notification ID, even when several notifications were due.
            if (notificationUsers[key].Count > 0)
            {
              notification = Notifications.GetNotification(notificationUsers[key][0]);
            }

            // One mail is built and sent for each unique content returned for the user's
            // notification IDs.
            var notificationContents = Notifications.GetUniqueNotificationContents(string.Join(",", userNotificationIDs) + ",");

            foreach (var notificationContent in notificationContents)
            {
              StringBuilder notificationBodyText = new StringBuilder();

              // HTML content is wrapped in the mail template file from the service directory,
              // while plain content becomes the whole body; both paths go through the same
              // $NotificationContent$ replacement.
              if (notificationContent.IsHtml)
              {
                notificationBodyText.Append(File.ReadAllText(ServiceConfiguration.ServiceExecutableDirectory + ServiceConfiguration.MailTemplate));
              }
              else
              {
                notificationBodyText.Append("$NotificationContent$");
              }

              // The later placeholders are searched after the content is inserted, so
              // $TasksSummaryTable$ or $TaskOwner$ written in the content itself are also
              // expanded.
              notificationBodyText.Replace(@"$NotificationContent$", notificationContent.Body);

              Logger.Write("Generating serialized task XML");

              StringBuilder tasksXML = new StringBuilder();

              StringWriter sw = new StringWriter(tasksXML);

              // The same tasks are serialized again for each content; this XML is the input to
              // both XSL transforms.
              XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Task>));

              xmlSerializer.Serialize(sw, tasks);

              xmlSerializer = null;

              sw.Close();

              sw = null;

              Logger.Write("Replacing dynamic texts in content");

              StringBuilder transformedText = new StringBuilder();

              XslCompiledTransform xslTransform = new XslCompiledTransform();

              // Each placeholder is rendered only if present, and every occurrence of it is
              // replaced with the same transform output.
              if (notificationBodyText.ToString().IndexOf("$TasksSummaryTable$") >= 0)
              {
                Logger.Write("Transforming $TasksSummaryTable$");

                xslTransform.Load(ServiceConfiguration.ServiceExecutableDirectory + ServiceConfiguration.TasksSummaryTableXsl);

                xslTransform.Transform(new XmlTextReader(new StringReader(tasksXML.ToString())), null, new XmlTextWriter(new StringWriter(transformedText)), null);

                xslTransform = null;

                notificationBodyText.Replace("$TasksSummaryTable$", transformedText.ToString());
              }

              if (notificationBodyText.ToString().IndexOf("$TaskOwner$") >= 0)
              {
                Logger.Write("Transforming $TaskOwner$");

                // A fresh builder and transform are needed because the summary branch may already
                // have filled and released the earlier ones.
                transformedText = new StringBuilder();

                xslTransform = new XslCompiledTransform();

                xslTransform.Load(ServiceConfiguration.ServiceExecutableDirectory + ServiceConfiguration.TaskOwnerXsl);

                xslTransform.Transform(new XmlTextReader(new StringReader(tasksXML.ToString())), null, new XmlTextWriter(new StringWriter(transformedText)), null);

                xslTransform = null;

                notificationBodyText.Replace("$TaskOwner$", transformedText.ToString());
              }

              Logger.Write("Getting the notification processor");

              // A new processor instance is created for each mail.
              INotificationProcessor notificationProcessor = GetNotificationProcessor();

              if (notificationProcessor != null)
              {
                EmailNotification emailNotification = new EmailNotification();

                // The literal address $TaskOwner$, after trimming, means send to the user being
                // processed; otherwise the first recipient's address is used as given. Only one
                // recipient is ever added.
                if (notification.Recipients[0].Address.Trim() == "$TaskOwner$")
                  emailNotification.To.Add(user.EmailAddress);
                else
                  emailNotification.To.Add(notification.Recipients[0].Address);
                emailNotification.Subject = notification.Subject;
                emailNotification.Body = notificationBodyText.ToString();
                emailNotification.IsBodyHtml = notificationContent.IsHtml;
                emailNotification.Priority = MailPriority.Normal;

                foreach (var r in emailNotification.To)
                {
                  Logger.Write("Sending Notification to " + r);
                }

                // An exception here aborts the rest of the run, including the processed-record
                // updates below; the timer handler logs it.
                notificationProcessor.Send(emailNotification);
              }

              notificationBodyText = null;
              tasksXML = null;
              transformedText = null;
            }
          }

          Logger.Write("Updating database to indicate the notification has been processed");

          // Removes IDs shared by several users so each is recorded once, with the same timestamp
          // used for the due checks.
          List<int> notificationIDsFinal = new List<int>();

          foreach (var userNotificationIDs in notificationUsers.Values)
          {
            foreach (var notificationID in userNotificationIDs)
            {
              if (!notificationIDsFinal.Contains(notificationID)) notificationIDsFinal.Add(notificationID);
            }
          }

          foreach (var id in notificationIDsFinal)
          {
            Notifications.AddProcesssedNotification(id, now);
          }
        }
      }
    }

    /// <summary>
    /// Converts the framework weekday to the single matching DaysOfWeek flag, e.g. Tuesday becomes
    /// DaysOfWeek.Tuesday; any other value gives 0.
    /// </summary>
    private static DaysOfWeek FromDayOfWeekToDaysOfWeek(DayOfWeek weekday)
    {
      DaysOfWeek daysOfWeek = 0;

      if (weekday == DayOfWeek.Sunday) daysOfWeek |= DaysOfWeek.Sunday;
      if (weekday == DayOfWeek.Monday) daysOfWeek |= DaysOfWeek.Monday;
      if (weekday == DayOfWeek.Tuesday) daysOfWeek |= DaysOfWeek.Tuesday;
      if (weekday == DayOfWeek.Wednesday) daysOfWeek |= DaysOfWeek.Wednesday;
      if (weekday == DayOfWeek.Thursday) daysOfWeek |= DaysOfWeek.Thursday;
      if (weekday == DayOfWeek.Friday) daysOfWeek |= DaysOfWeek.Friday;
      if (weekday == DayOfWeek.Saturday) daysOfWeek |= DaysOfWeek.Saturday;

      return daysOfWeek;
    }

    /// <summary>
    /// Creates the type named by the notificationType setting on each call. If the name does not
    /// resolve, or the type has no parameterless constructor or does not implement
    /// INotificationProcessor, the exception propagates to the timer handler, which logs it.
    /// </summary>
    private static INotificationProcessor GetNotificationProcessor()
    {
      INotificationProcessor instance = null;

      try
      {
        instance = (INotificationProcessor)Activator.CreateInstance(ServiceConfiguration.NotificationType);
      }
      catch
      {
        throw;
      }

      return instance;
    }
  }
}

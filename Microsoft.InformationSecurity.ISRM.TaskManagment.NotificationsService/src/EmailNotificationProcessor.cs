/*
 * Checks and delivers email notifications over SMTP. Send builds a MailMessage from an
 * EmailNotification's recipients, subject, body, HTML flag and priority. It takes the sender
 * address and SMTP host from configuration and sends with the service account's network
 * credentials; other Notification types are ignored. Validate checks the fields of any
 * Notification against length limits and the configured address pattern.
 */
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  internal class EmailNotificationProcessor : INotificationProcessor
  {
    #region INotificationProcessor Members

    public void Send(Notification notificationDetails)
    {
      // Anything that is not an EmailNotification returns without sending or throwing.
      if (notificationDetails is EmailNotification)
      {
        EmailNotification emailNotificationDetails = (EmailNotification)notificationDetails;

        using (MailMessage emailMessage = new MailMessage())
        {
          foreach (string to in emailNotificationDetails.To)
          {
            // A malformed address makes MailAddress throw FormatException before anything is sent.
            emailMessage.To.Add(new MailAddress(to));
          }

          emailMessage.Subject = emailNotificationDetails.Subject;
          emailMessage.Body = emailNotificationDetails.Body;
          emailMessage.IsBodyHtml = emailNotificationDetails.IsBodyHtml;
          emailMessage.Priority = emailNotificationDetails.Priority;

          emailMessage.From = new MailAddress(ServiceConfiguration.FromEmailAddress);

          using (SmtpClient smtpClient = new SmtpClient(ServiceConfiguration.SmtpServer))
          {
            //We want to use the credentials of the user running the service (set as
            //UseDefaultCredentials does, which Mono doesn't implement)
            smtpClient.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
            smtpClient.Send(emailMessage);
          }
        }
      }
    }

    public bool Validate(Notification notificationDetails)
    {
      if (notificationDetails != null)
      {
        // Every check must pass: a body, a subject shorter than 255, and recipients that all
        // match the address expression.
        if (notificationDetails.Body.Length == 0) return false;
        if (notificationDetails.Subject.Length == 0 || notificationDetails.Subject.Length >= 255) return false;
        if (notificationDetails.To.Count == 0) return false;

        foreach (string address in notificationDetails.To)
        {
          // Regex.IsMatch accepts a match anywhere in the string unless the configured pattern is
          // anchored.
          if (!Regex.IsMatch(address, ServiceConfiguration.EmailRegularExpression)) return false;
        }

        return true;
      }

      // A null notification is invalid.
      return false;
    }

    #endregion
  }
}

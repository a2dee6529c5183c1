using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  internal class EmailNotificationProcessor : INotificationProcessor
  {
    #region INotificationProcessor Members

    public void Send(Notification notificationDetails)
    {
      // Any notification that is not an EmailNotification is silently ignored.
      if (notificationDetails is EmailNotification)
      {
        EmailNotification emailNotificationDetails = (EmailNotification)notificationDetails;

        MailMessage emailMessage = new MailMessage();

        foreach (string to in emailNotificationDetails.To)
        {
          // MailAddress throws a FormatException on a malformed address, which aborts the whole
          // processing run.
          emailMessage.To.Add(new MailAddress(to));
        }

        emailMessage.Subject = emailNotificationDetails.Subject;
        emailMessage.Body = emailNotificationDetails.Body;
        emailMessage.IsBodyHtml = emailNotificationDetails.IsBodyHtml;
        emailMessage.Priority = emailNotificationDetails.Priority;

        emailMessage.From = new MailAddress(ServiceConfiguration.FromEmailAddress);

        // A new SmtpClient is created per message on the default port, authenticating as the
        // service account.
        SmtpClient smtpClient = new SmtpClient(ServiceConfiguration.SmtpServer);

        //We want to use the credentials of the user running the service (set as
        //UseDefaultCredentials does, which Mono doesn't implement)
        smtpClient.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
        smtpClient.Send(emailMessage);
      }
    }

    public bool Validate(Notification notificationDetails)
    {
      if (notificationDetails != null)
      {
        // Returns true as soon as any one of the checks passes, so most notifications pass and the
        // regex is reached only when To is empty.
        if (notificationDetails.Body.Length > 0) return true;
        if (notificationDetails.Subject.Length > 0 && notificationDetails.Subject.Length < 255) return true;
        if (notificationDetails.To.Count > 0) return true;

        foreach (string address in notificationDetails.To)
        {
          return !Regex.IsMatch(address, ServiceConfiguration.EmailRegularExpression);
        }
      }

      return false;
    }

    #endregion
  }
}

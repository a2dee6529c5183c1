/*
 * Adds mail priority and an HTML-body flag to the base notification; EmailNotificationProcessor
 * copies both onto the outgoing message.
 */
using System.Net.Mail;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  internal class EmailNotification : Notification
  {
    private MailPriority priority; //Low, Normal, High
    public MailPriority Priority
    {
      get { return priority; }
      set { priority = value; }
    }
    private bool isBodyHtml;
    public bool IsBodyHtml
    {
      get { return isBodyHtml; }
      set { isBodyHtml = value; }
    }
  }
}

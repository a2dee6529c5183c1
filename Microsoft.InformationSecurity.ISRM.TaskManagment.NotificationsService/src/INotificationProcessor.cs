/*
 * Contract for a notification channel: check a notification, then deliver it.
 */
namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  interface INotificationProcessor
  {
    bool Validate(Notification notificationDetails);
    void Send(Notification notificationDetails);
  }
}

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.NotificationsService
{
    /// <summary>
    /// The notification template of the data classes, under the name the web's pages use.
    /// </summary>
    public class NotificationContent : Microsoft.InformationSecurity.ISRM.TaskManagment.Classes.NotificationContent
    {
    }
}

/*
 * Process entry point: passes one NotificationService to ServiceBase.Run, which blocks while the
 * service control manager drives OnStart and OnStop.
 */
using System.ServiceProcess;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  public class ServiceMain
  {
    // The main entry point for the process
    public static void Main(string[] args)
    {
      ServiceBase[] servicesToRun;

      servicesToRun = new ServiceBase[] { new NotificationService() };

      ServiceBase.Run(servicesToRun);
    }
  }
}

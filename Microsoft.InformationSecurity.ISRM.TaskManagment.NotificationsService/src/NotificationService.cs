/*
 * Windows service host whose OnStart and OnStop delegate to ServiceManager, which owns the polling
 * timer. Both constructors create the components container, and it is disposed together with the
 * service.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using Microsoft.InformationSecurity.ISRM.TaskManagment.Classes;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  public class NotificationService : ServiceBase
  {
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    private System.ComponentModel.IContainer components = null;

    public NotificationService()
    {
      InitializeComponent();
    }

    public NotificationService(IContainer container)
    {
      // Registering with the container means disposing the container also disposes this service.
      container.Add(this);
      InitializeComponent();
    }

    private void Init()
    {
      this.ServiceName = ServiceConfiguration.ServiceName;
    }

    protected override void OnStart(string[] args)
    {
      ServiceManager.InitService();
    }

    protected override void OnStop()
    {
      ServiceManager.TerminateService();
    }
  }
}

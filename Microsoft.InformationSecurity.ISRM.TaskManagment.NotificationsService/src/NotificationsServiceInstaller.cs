/*
 * Installs and removes the notifications service and writes installer parameters into its deployed
 * configuration file. Install creates the service and process installers at install time and
 * registers the service under the SERVICE_NAME parameter, running as NetworkService with manual
 * start. It then rewrites six settings in NotificationsService.exe.config. Uninstall reads the
 * service name back from that file, so it removes the same service that Install registered.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Xml;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  [RunInstaller(true)]
  public class NotificationsServiceInstaller : Installer
  {
    public NotificationsServiceInstaller()
    {
      InitializeComponent();
    }

    private System.ServiceProcess.ServiceInstaller serviceInstaller;
    private ServiceProcessInstaller processInstaller;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Expects the context parameters SERVICE_NAME, INSTALLDIR, NOT_BUILD_TIME, SMTP_SERVER,
    /// FROM_EMAIL, DBCONN and SERVICE_LOG_FILENAME.
    /// </summary>
    public override void Install(IDictionary stateSaver)
    {
      processInstaller = new ServiceProcessInstaller();
      serviceInstaller = new ServiceInstaller();

      processInstaller.Account = ServiceAccount.NetworkService;
      serviceInstaller.StartType = ServiceStartMode.Manual;
      serviceInstaller.ServiceName = Context.Parameters["SERVICE_NAME"];

      // Both installers must be in Installers before base.Install, which runs each child installer
      // in turn.
      this.Installers.Add(serviceInstaller);
      this.Installers.Add(processInstaller);

      base.Install(stateSaver);

      // INSTALLDIR is concatenated without a separator, so it must already end with one.
      string fileName = Context.Parameters["INSTALLDIR"] + "NotificationsService.exe.config";

      // If the file is absent, the service stays installed with the configuration as shipped.
      if (File.Exists(fileName))
      {
        XmlDocument newConfigFile = new XmlDocument();
        // With no resolver, external references such as DTDs are not fetched while loading.
        newConfigFile.XmlResolver = null;

        newConfigFile.Load(fileName);

        // Each XPath expects its node to exist; the appSettings keys written here are ones
        // ServiceConfiguration reads at run time.
        XmlNode selectSingleNode = newConfigFile.SelectSingleNode("/configuration/appSettings/add[@key='notificationsBuildTime']");
        selectSingleNode.Attributes["value"].Value = Context.Parameters["NOT_BUILD_TIME"];

        selectSingleNode = newConfigFile.SelectSingleNode("/configuration/appSettings/add[@key='smtpServer']");
        selectSingleNode.Attributes["value"].Value = Context.Parameters["SMTP_SERVER"];

        selectSingleNode = newConfigFile.SelectSingleNode("/configuration/appSettings/add[@key='fromEmailAddress']");
        selectSingleNode.Attributes["value"].Value = Context.Parameters["FROM_EMAIL"];

        selectSingleNode = newConfigFile.SelectSingleNode("/configuration/appSettings/add[@key='serviceName']");
        selectSingleNode.Attributes["value"].Value = Context.Parameters["SERVICE_NAME"];

        selectSingleNode = newConfigFile.SelectSingleNode("/configuration/connectionStrings/add[@name='ISRMDB']");
        selectSingleNode.Attributes["connectionString"].Value = Context.Parameters["DBCONN"];

        selectSingleNode = newConfigFile.SelectSingleNode("/configuration/loggingConfiguration/listeners/add[@name='FlatFile TraceListener']");
        selectSingleNode.Attributes["fileName"].Value = Context.Parameters["SERVICE_LOG_FILENAME"];

        newConfigFile.Save(fileName);
      }
    }

    public override void Uninstall(IDictionary savedState)
    {
      try
      {
        string fileName = Context.Parameters["INSTALLDIR"] + "NotificationsService.exe.config";

        if (File.Exists(fileName))
        {
          XmlDocument configFile = new XmlDocument();
          configFile.XmlResolver = null;

          configFile.Load(fileName);

          // The name stored at install time identifies which service to remove.
          XmlNode selectSingleNode = configFile.SelectSingleNode("/configuration/appSettings/add[@key='serviceName']");

          processInstaller = new ServiceProcessInstaller();
          serviceInstaller = new ServiceInstaller();

          serviceInstaller.ServiceName = selectSingleNode.Attributes["value"].Value;

          this.Installers.Add(serviceInstaller);
          this.Installers.Add(processInstaller);
        }

        // If the config file is missing, no ServiceInstaller is added before this call. Any
        // exception, from loading the file or from uninstalling, is discarded and the method
        // returns normally.
        base.Uninstall(savedState);
      }
      catch { }
    }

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
    }
  }
}

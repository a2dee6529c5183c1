using System;
using System.Configuration;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.NotificationsService
{
  /// <summary>
  /// Settings are read from the config on every access, so edits take effect at the next read, and
  /// a missing or malformed value throws at that point.
  /// </summary>
  internal static class ServiceConfiguration
  {
    /// <summary>
    /// Time of day when the notifications need to be built
    /// </summary>
    public static TimeSpan NotificationsBuildTime
    {
      // Parsed with TimeSpan.Parse, for example "07:30" gives 7 hours 30 minutes; only the hours
      // and minutes are compared.
      get { return TimeSpan.Parse(ConfigurationManager.AppSettings["notificationsBuildTime"]); }
    }

    /// <summary>
    /// Number of simultaneous message deliveries
    /// </summary>
    public static int SimultaneousMessageCount
    {
      get { return int.Parse(ConfigurationManager.AppSettings["simultaneousMessageCount"]); }
    }

    public static int ManualNotificationsCheckMinutes
    {
      get { return int.Parse(ConfigurationManager.AppSettings["manualDBNotificationCheck"]); }
    }

    public static string ServiceName
    {
      get { return ConfigurationManager.AppSettings["serviceName"]; }
    }

    public static string TasksSummaryTableXsl
    {
      get { return ConfigurationManager.AppSettings["$TasksSummaryTable$XSL"]; }
    }

    public static string TaskOwnerXsl
    {
      get { return ConfigurationManager.AppSettings["$TaskOwner$XSL"]; }
    }

    public static string MailTemplate
    {
      get { return ConfigurationManager.AppSettings["mailTemplate"]; }
    }

    /// <summary>
    /// Ends with a separator, so file names from the config are appended directly; mono-service
    /// gives the base directory without one.
    /// </summary>
    public static string ServiceExecutableDirectory
    {
      get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar; }
    }

    /// <summary>
    /// Notification type
    /// </summary>
    public static Type NotificationType
    {
      // Needs a type name that Type.GetType can resolve; an unresolvable name yields null.
      get { return Type.GetType(ConfigurationManager.AppSettings["notificationType"]); }
    }

    public static string EmailRegularExpression
    {
      get { return ConfigurationManager.AppSettings["emailRegex"]; }
    }

    public static string SmtpServer
    {
      get { return ConfigurationManager.AppSettings["smtpServer"]; }
    }

    public static string FromEmailAddress
    {
      get { return ConfigurationManager.AppSettings["fromEmailAddress"]; }
    }
  }
}

// Stand-in for Enterprise Library's Logging block (not served by NuGet): Logger.Write appends a
// line to the file of the listener named "FlatFile TraceListener" in the loggingConfiguration
// section of the program's config.
using System;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        static readonly object fileLock = new object();

        public static void Write(object message)
        {
            XmlNode section = (XmlNode)ConfigurationManager.GetSection("loggingConfiguration");
            XmlAttribute fileName = section == null ? null
                : (XmlAttribute)section.SelectSingleNode("listeners/add[@name='FlatFile TraceListener']/@fileName");
            if (fileName == null)
                return;

            lock (fileLock)
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName.Value),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>Hands the loggingConfiguration section to Logger as it stands in the config.</summary>
    public class LoggingSettings : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}

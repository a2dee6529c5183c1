// Stand-in for the AuthZ, task and risk services that the ISRM web calls, for Back end's tests and runs.
// Entry point and data: loads data.xml beside the program (or the file named by the first argument),
// opens one ServiceHost per service on the endpoints of Services.exe.config and runs until killed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml.Linq;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService;

namespace ServicesStandIn
{
    /// <summary>
    /// A user with the roles the AuthZ service gives them.
    /// </summary>
    internal sealed class UserRecord
    {
        public string Alias;
        public int PersonId;
        public string FullName;
        public List<string> Roles = new List<string>();
    }

    /// <summary>
    /// A task with the person it is assigned to and its group.
    /// </summary>
    internal sealed class TaskRecord
    {
        public int ID;
        public string Title;
        public string Status;
        public DateTime DueDate;
        public int PersonId;
        public int GroupId;
    }

    /// <summary>
    /// A risk with its owner.
    /// </summary>
    internal sealed class RiskRecord
    {
        public int ID;
        public string Title;
        public string Status;
        public DateTime CreatedDate;
        public int OwnerId;
    }

    /// <summary>
    /// Everything the services serve, in memory; callers take <see cref="Lock"/> around any use.
    /// </summary>
    internal sealed class Data
    {
        public readonly object Lock = new object();
        public List<UserRecord> Users;
        public List<Group> Groups;
        public List<TaskRecord> Tasks;
        public List<RiskRecord> Risks;

        /// <summary>
        /// Reads the data file; dueInDays and createdDaysAgo count from today's UTC date.
        /// </summary>
        public static Data Load(string path)
        {
            XElement root = XElement.Load(path);
            DateTime today = DateTime.UtcNow.Date;
            Func<XElement, string, int> num = (e, name) => (int?)e.Attribute(name) ?? 0;
            return new Data
            {
                Users = root.Elements("users").Elements("user").Select(e => new UserRecord
                {
                    Alias = (string)e.Attribute("alias"),
                    PersonId = num(e, "personId"),
                    FullName = (string)e.Attribute("fullName"),
                    Roles = e.Elements("role").Select(r => r.Value.Trim()).ToList()
                }).ToList(),
                Groups = root.Elements("groups").Elements("group").Select(e => new Group
                {
                    ID = num(e, "id"),
                    Name = (string)e.Attribute("name"),
                    Active = (bool?)e.Attribute("active") ?? true,
                    LastUpdatedBy = (string)e.Attribute("lastUpdatedBy"),
                    LastUpdatedDate = ((DateTime?)e.Attribute("lastUpdatedDate") ?? today).ToUniversalTime()
                }).ToList(),
                Tasks = root.Elements("tasks").Elements("task").Select(e => new TaskRecord
                {
                    ID = num(e, "id"),
                    Title = (string)e.Attribute("title"),
                    Status = (string)e.Attribute("status"),
                    DueDate = DateTime.SpecifyKind(today.AddDays(num(e, "dueInDays")), DateTimeKind.Unspecified),
                    PersonId = num(e, "personId"),
                    GroupId = num(e, "groupId")
                }).ToList(),
                Risks = root.Elements("risks").Elements("risk").Select(e => new RiskRecord
                {
                    ID = num(e, "id"),
                    Title = (string)e.Attribute("title"),
                    Status = (string)e.Attribute("status"),
                    CreatedDate = today.AddDays(-num(e, "createdDaysAgo"))
                        + TimeSpan.Parse((string)e.Attribute("time") ?? "09:00", CultureInfo.InvariantCulture),
                    OwnerId = num(e, "ownerId")
                }).ToList()
            };
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            Data data = Data.Load(path);
            try
            {
                foreach (object service in new object[] { new AuthZService(data), new TasksService(data), new ManageRisk(data) })
                {
                    var host = new ServiceHost(service);
                    host.Open();
                    foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                        Console.WriteLine("Listening on {0} ({1})", endpoint.Address.Uri, endpoint.Contract.ConfigurationName);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Services: " + ex.Message);
                return 1;
            }

            // Runs until killed (SIGTERM, or Ctrl-C on a terminal); standard input is never read. The
            // hosts are not closed on the way out: Mono logs errors when closing several services
            // that share one port, and the port is freed with the process anyway.
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}

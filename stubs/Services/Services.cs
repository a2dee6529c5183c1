// Stand-in for the AuthZ, task and risk services that the ISRM web calls, for Back end's tests and runs.
// The three services over the shared in-memory data; bad requests throw ArgumentException, which
// reaches the client as FaultException<ExceptionDetail> (exception detail is included in faults).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Microsoft.InformationSecurity.CISF.Security.AuthZServices;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.RiskService;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService;

namespace ServicesStandIn
{
    /// <summary>
    /// Sorting and 1-based paging shared by the searches.
    /// </summary>
    internal static class Rows
    {
        /// <summary>
        /// Sorts by the named public property of T, then by id.
        /// </summary>
        public static IEnumerable<T> Sort<T>(IEnumerable<T> rows, string sortField, bool descending, Func<T, int> id)
        {
            PropertyInfo property = typeof(T).GetProperty(sortField, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
                throw new ArgumentException("Unknown sort field '" + sortField + "'.");
            Func<T, object> key = r => property.GetValue(r, null);
            return (descending ? rows.OrderByDescending(key, Comparer<object>.Default) : rows.OrderBy(key, Comparer<object>.Default)).ThenBy(id);
        }

        /// <summary>
        /// maximumRows rows from the 1-based startRowIndex; maximumRows 0 (or less) means all.
        /// </summary>
        public static T[] Page<T>(IEnumerable<T> rows, int maximumRows, int startRowIndex)
        {
            rows = rows.Skip(Math.Max(startRowIndex, 1) - 1);
            return (maximumRows > 0 ? rows.Take(maximumRows) : rows).ToArray();
        }
    }

    /// <summary>
    /// Users and their roles.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public sealed class AuthZService : IAuthZService
    {
        private readonly Data data;

        internal AuthZService(Data data) { this.data = data; }

        private static User ToUser(UserRecord u) { return new User { Alias = u.Alias, PersonId = u.PersonId, FullName = u.FullName }; }

        /// <summary>
        /// The users holding the role (role names compared case-insensitively).
        /// </summary>
        public User[] GetUsersInRole(string role)
        {
            lock (data.Lock)
                return data.Users.Where(u => u.Roles.Any(r => string.Equals(r, role, StringComparison.OrdinalIgnoreCase))).Select(ToUser).ToArray();
        }

        /// <summary>
        /// The user with the alias (case-insensitive), or null.
        /// </summary>
        public User GetUserInformation(string alias)
        {
            lock (data.Lock)
                return data.Users.Where(u => string.Equals(u.Alias, alias, StringComparison.OrdinalIgnoreCase)).Select(ToUser).FirstOrDefault();
        }
    }

    /// <summary>
    /// Task groups and the task search.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public sealed class TasksService : ITasksService
    {
        private readonly Data data;

        internal TasksService(Data data) { this.data = data; }

        /// <summary>
        /// The active groups with the number of tasks in each.
        /// </summary>
        public Group[] GetActiveGroups()
        {
            lock (data.Lock)
                return data.Groups.Where(g => g.Active).Select(g => new Group
                {
                    ID = g.ID, Name = g.Name, Active = g.Active, LastUpdatedBy = g.LastUpdatedBy,
                    LastUpdatedDate = g.LastUpdatedDate, PersonID = g.PersonID,
                    TaskCount = data.Tasks.Count(t => t.GroupId == g.ID)
                }).ToArray();
        }

        /// <summary>
        /// Stores a new active group and returns its id.
        /// </summary>
        public int AddGroup(Group group)
        {
            lock (data.Lock)
            {
                CheckName(group, 0);
                int id = data.Groups.Count == 0 ? 1 : data.Groups.Max(g => g.ID) + 1;
                data.Groups.Add(new Group
                {
                    ID = id, Name = group.Name, Active = true, LastUpdatedBy = group.LastUpdatedBy,
                    LastUpdatedDate = DateTime.UtcNow, PersonID = group.PersonID
                });
                return id;
            }
        }

        /// <summary>
        /// Renames a group and records who updated it.
        /// </summary>
        public void UpdateGroup(Group group)
        {
            lock (data.Lock)
            {
                CheckName(group, group.ID);
                Group stored = Find(group.ID);
                stored.Name = group.Name;
                stored.LastUpdatedBy = group.LastUpdatedBy;
                stored.LastUpdatedDate = DateTime.UtcNow;
                stored.PersonID = group.PersonID;
            }
        }

        /// <summary>
        /// Removes a group that has no tasks.
        /// </summary>
        public void DeleteGroup(Group group)
        {
            lock (data.Lock)
            {
                Group stored = Find(group.ID);
                if (data.Tasks.Any(t => t.GroupId == stored.ID))
                    throw new ArgumentException("The group " + stored.Name + " still has tasks and cannot be deleted.");
                data.Groups.Remove(stored);
            }
        }

        private Group Find(int id)
        {
            Group stored = data.Groups.FirstOrDefault(g => g.ID == id);
            if (stored == null)
                throw new ArgumentException("There is no group with the id " + id + ".");
            return stored;
        }

        /// <summary>
        /// Refuses a name that a group other than ownId already has.
        /// </summary>
        private void CheckName(Group group, int ownId)
        {
            if (data.Groups.Any(g => g.ID != ownId && string.Equals(g.Name, group.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A group named " + group.Name + " already exists.");
        }

        /// <summary>
        /// One page of the matching tasks; startRowIndex is 1-based.
        /// </summary>
        public TaskInformation[] SearchTasks(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly, int maximumRows, int startRowIndex)
        {
            lock (data.Lock)
                return Rows.Page(Rows.Sort(Match(field, soperator, values, isTaskUser, personID, isActiveTasksOnly), sortField, sortDescending, t => t.TaskID), maximumRows, startRowIndex);
        }

        /// <summary>
        /// How many tasks the search matches.
        /// </summary>
        public int SearchTasksCount(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly)
        {
            lock (data.Lock)
                return Match(field, soperator, values, isTaskUser, personID, isActiveTasksOnly).Count;
        }

        /// <summary>
        /// The tasks whose "AssignedTo" is "=" the person id values[0].
        /// </summary>
        private List<TaskInformation> Match(string field, string soperator, string[] values, bool isTaskUser, int personID, bool isActiveTasksOnly)
        {
            if (field != "AssignedTo" || soperator != "=")
                throw new ArgumentException("Unknown search '" + field + " " + soperator + "'.");

            return data.Tasks
                .Where(t => t.PersonId.ToString(CultureInfo.InvariantCulture) == values[0])
                .Where(t => !isTaskUser || t.PersonId == personID)
                .Where(t => !isActiveTasksOnly || !string.Equals(t.Status, "Completed", StringComparison.OrdinalIgnoreCase))
                .Select(t => new TaskInformation
                {
                    TaskID = t.ID, Title = t.Title, TaskStatus = t.Status, DueDate = t.DueDate,
                    AssignedTo = data.Users.Where(u => u.PersonId == t.PersonId).Select(u => u.FullName).FirstOrDefault()
                }).ToList();
        }
    }

    /// <summary>
    /// The risk search.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public sealed class ManageRisk : IManageRisk
    {
        private readonly Data data;

        internal ManageRisk(Data data) { this.data = data; }

        /// <summary>
        /// One page of the matching risks; sortAscDesc 1 is descending, startRowIndex is 1-based.
        /// </summary>
        public RiskInformation[] BasicSearchRisk(string fieldName, string fieldoperator, string sortField, int sortAscDesc, int maximumRows, int startRowIndex, string value1, string value2, int personID, int isRoleFilter)
        {
            lock (data.Lock)
                return Rows.Page(Rows.Sort(Match(fieldName, fieldoperator, value1, value2, personID, isRoleFilter), sortField, sortAscDesc == 1, r => r.RiskID), maximumRows, startRowIndex);
        }

        /// <summary>
        /// How many risks the search matches.
        /// </summary>
        public int BasicSearchRiskCount(string fieldName, string fieldoperator, string value1, string value2, int personID, int isRoleFilter)
        {
            lock (data.Lock)
                return Match(fieldName, fieldoperator, value1, value2, personID, isRoleFilter).Count;
        }

        /// <summary>
        /// The risks created between the dates value1 and value2 (whole days, both included, in this
        /// machine's culture) for "Risk Created Date" "Between". With isRoleFilter 1, only those
        /// owned by personID.
        /// </summary>
        private List<RiskInformation> Match(string fieldName, string fieldoperator, string value1, string value2, int personID, int isRoleFilter)
        {
            if (fieldName != "Risk Created Date" || fieldoperator != "Between")
                throw new ArgumentException("Unknown search '" + fieldName + " " + fieldoperator + "'.");
            DateTime from = ParseDate(value1), to = ParseDate(value2);
            return data.Risks
                .Where(r => r.CreatedDate.Date >= from && r.CreatedDate.Date <= to)
                .Where(r => isRoleFilter != 1 || r.OwnerId == personID)
                .Select(r => new RiskInformation { RiskID = r.ID, Title = r.Title, RiskStatus = r.Status, RiskCreatedDate = r.CreatedDate })
                .ToList();
        }

        private static DateTime ParseDate(string value)
        {
            DateTime date;
            if (!DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                throw new ArgumentException("'" + value + "' is not a date.");
            return date.Date;
        }
    }
}

using System.Collections.Generic;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// Domain class that reads the users and tasks that notifications are built for.
    /// </summary>
    public class Tasks
    {
        /// <summary>
        /// Gets a user given a person ID.
        /// </summary>
        /// <param name="userID">User person ID.</param>
        /// <returns>The user, or null when no person has that ID.</returns>
        public static User GetUser(int userID)
        {
            User user = null;
            Database db = null;
            IDataReader reader = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                reader = db.ExecuteReader("ISRM_spGetUser", userID);
                while (reader.Read())
                {
                    user = new User();
                    user.ID = reader.GetInt32(0);
                    user.Name = reader.GetString(1);
                    user.EmailAddress = reader.GetString(2);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                if (db != null)
                {
                    db = null;
                }
            }

            return user;
        }

        /// <summary>
        /// Gets the tasks of a user whose schedule holds one of the given notifications.
        /// </summary>
        /// <param name="userID">User person ID.</param>
        /// <param name="notificationIDs">Notification IDs, each followed by a comma.</param>
        public static List<Task> GetTasksByNotification(int userID, string notificationIDs)
        {
            List<Task> tasks = new List<Task>();
            Database db = null;
            IDataReader reader = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                reader = db.ExecuteReader("ISRM_spGetTasksByNotification", userID, notificationIDs);
                while (reader.Read())
                {
                    Task task = new Task();
                    task.ID = reader.GetInt32(0);
                    task.Title = reader.GetString(1);
                    task.Status = reader.GetString(2);
                    task.DueDate = reader.GetDateTime(3);
                    task.Owner = reader.GetString(4);

                    tasks.Add(task);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

                if (db != null)
                {
                    db = null;
                }
            }

            return tasks;
        }
    }
}

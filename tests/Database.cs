/*
 * Inserts rows straight into the ISRM tables over the ISRMDB connection string and returns each
 * new row's ID. The assembly attribute turns off parallel runs across test classes, since they all
 * share that one database.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The persons and tasks that no API of Back end writes, inserted with SQL through the SQL
    /// Server stand-in; names are unique to each call.
    /// </summary>
    static class Database
    {
        public static string Unique(string name)
        {
            // Appends a space and the first eight hex digits of a new GUID, so repeated runs
            // against a kept database don't clash on names that must be unique.
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static int AddPerson(string fullName, string emailAddress)
        {
            return Insert("INSERT INTO ISRM_Person (FullName, EmailAddress) VALUES (@fullName, @emailAddress)",
                ("@fullName", fullName), ("@emailAddress", emailAddress));
        }

        public static int AddTask(string title, DateTime dueDate, int personID, int scheduleID)
        {
            return Insert("INSERT INTO ISRM_Task (Title, Status, DueDate, AssignedToPersonID, ScheduleID) VALUES (@title, @status, @dueDate, @personID, @scheduleID)",
                ("@title", title), ("@status", "Open"), ("@dueDate", dueDate), ("@personID", personID), ("@scheduleID", scheduleID));
        }

        /// <summary>
        /// The appended SELECT returns the ID the insert just generated, and ExecuteScalar reads it
        /// as the first value of the first result set. Each parameter's SQL type is inferred from
        /// its value.
        /// </summary>
        static int Insert(string sql, params (string name, object value)[] parameters)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["ISRMDB"].ConnectionString))
            using (var command = new SqlCommand(sql + "; SELECT CAST(LAST_INSERT_ID() AS SIGNED)", connection))
            {
                foreach (var (name, value) in parameters)
                    command.Parameters.AddWithValue(name, value);
                connection.Open();
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}

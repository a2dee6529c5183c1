/*
 * Reads and writes notification contents, notification schedules, their notifications and
 * recipients in the ISRMDB database, always through stored procedures run by the Enterprise
 * Library data block. Each write method checks its input, then its validation rule set, before it
 * touches the database, so bad input fails without a round trip. Adding or updating a schedule
 * writes the schedule row, then each notification, then each recipient of that notification, all
 * on one connection and one transaction. Database errors whose text matches a known database
 * message become ArgumentException; other errors are rethrown unchanged. Read methods map result
 * columns by position into new objects, and every method creates its own Database instance, so
 * calls share no state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Messages = Microsoft.InformationSecurity.Risk.ResourceMessages.ReadResourceMessage;
using System.Collections.ObjectModel;
using System.Collections.Generic;


namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// Domain class that contains methods that work with notifications in the database.
    /// </summary>
    public  class Notifications
    {
        /// <summary>
        /// Adds notification content.
        /// </summary>
        /// <param name="content">NotificationContent object.</param>
        /// <returns>id of a new ContentID.</returns>
        public static int AddNotificationContent(NotificationContent content)
        {
            // The null check has to come first because the checks below read content.Name and
            // content.Body.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            // These two explicit checks run before the rule set, so an empty name or body gets its
            // own message rather than the generic validation failure; an empty string also raises
            // ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(content.Name))
            {
                throw new ArgumentNullException("ContentName", Messages.GetServiceMessage("ContentNameNotNull"));
            }

            if (string.IsNullOrEmpty(content.Body))
            {
                throw new ArgumentNullException("ContentBody", Messages.GetServiceMessage("ContentBodyNotNull"));
            }

            //validation
            ValidationResults results = Validation.Validate(content, new string[] { "NotificationContentBasicRules" });
            // Only the rules in the "NotificationContentBasicRules" rule set are checked. The
            // detailed results are discarded, and any failing rule gives the same single
            // ContentValidationFailed message.
            if (!results.IsValid)
            {
                throw new ArgumentException(Messages.GetServiceMessage("ContentValidationFailed"));
            }

            // The -1 is only a placeholder: a failing path ends in a throw, so a caller gets
            // either the id read back from the procedure or an exception.
            int contentID = -1;
            Database db = null;

            try
            {
                // The named entry "ISRMDB" is resolved through the data block's configuration, and
                // every method in this class uses that same name.
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                // The command has no connection of its own; db.ExecuteNonQuery(command) supplies
                // one, opening it for the call and closing it afterwards.
                SqlCommand command = new SqlCommand("ISRM_spInsertNotificationContent");
                command.CommandType = CommandType.StoredProcedure;

                //input parameters
                command.Parameters.Add("@name", SqlDbType.NVarChar, 100);
                // @body is declared without a size, so SqlClient sizes it from the length of the
                // value it is given.
                command.Parameters.Add("@body", SqlDbType.NVarChar);
                command.Parameters.Add("@isBodyHtml", SqlDbType.NVarChar, 100);
                command.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                // @contentID is first added as an input and only becomes an output on the line
                // that sets its Direction. That line must run before execution, or no id comes
                // back.
                command.Parameters.Add("@contentID", SqlDbType.Int);

                //assign parameter values
                command.Parameters["@name"].Value = content.Name;
                command.Parameters["@body"].Value = content.Body;
                command.Parameters["@isBodyHtml"].Value = content.IsHtml;
                command.Parameters["@username"].Value = content.LastUpdatedBy;

                //assign output parameter values
                command.Parameters["@contentID"].Direction = ParameterDirection.Output;

                // The parameter is added after the others; with CommandType.StoredProcedure,
                // SqlClient binds parameters by name, so their order in the collection does not
                // matter.
                command.Parameters.Add("@personID", SqlDbType.Int).Value = content.PersonID;

                //execute procedure
                db.ExecuteNonQuery(command);

                //assign new values
                contentID = (int)command.Parameters["@contentID"].Value;
            }
            catch (SqlException ex)
            {
                // The first error's text is the key the procedure raised (Message may join every
                // error). A known database message is returned as an ArgumentException; any other
                // SqlException is rethrown unchanged with its stack trace.
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                // Any exception that is not a SqlException, including an InvalidCastException from
                // reading the output id, passes through here unchanged; the finally block still
                // runs.
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    // Clearing db only drops the local reference; this method never opens a
                    // connection itself, so there is nothing else to release.
                    db = null;
                }
            }


            // This is the identity the procedure returned for the new content row, which later
            // code passes as @contentID when it writes notifications.
            return contentID;
        }


        /// <summary>
        /// Add a processed notification to the database.
        /// </summary>
        /// <param name="notificationID"></param>
        /// <param name="processedDate"></param>
        public static void AddProcesssedNotification(int notificationID, DateTime processedDate)
        {
            
            // Like the other single-call methods, this one builds a fresh Database inside the try
            // and does no input validation of its own.
            Database db = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                // This overload passes values positionally: the data block discovers the
                // procedure's parameters and assigns these arguments in order, so notificationID
                // and processedDate must stay in the procedure's parameter order.
                db.ExecuteNonQuery("ISRM_spInsertProcessedNotification",
                                   notificationID, 
                                   processedDate);
            }
            catch (SqlException ex)
            {
                // This is the same mapping as in AddNotificationContent. Only the first error's
                // text is looked up; a match becomes an ArgumentException carrying the mapped
                // text, and no match rethrows the original SqlException.
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }





        /// <summary>
        /// Updates a notification content.
        /// </summary>
        /// <param name="content">A notification content object.</param>
        public static void UpdateNotificationContent(NotificationContent content)
        {

            // The same three guards and the same rule set as in AddNotificationContent run here,
            // in the same order, so add and update reject the same inputs with the same messages.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (string.IsNullOrEmpty(content.Name))
            {
                throw new ArgumentNullException("ContentName", Messages.GetServiceMessage("ContentNameNotNull"));
            }

            if (string.IsNullOrEmpty(content.Body))
            {
                throw new ArgumentNullException("ContentBody", Messages.GetServiceMessage("ContentBodyNotNull"));
            }

            //validation
            ValidationResults results = Validation.Validate(content, new string[] { "NotificationContentBasicRules" });
            // Validation failure stops the update before any database call, so nothing is written
            // for invalid content.
            if (!results.IsValid)
            {
                throw new ArgumentException(Messages.GetServiceMessage("ContentValidationFailed"));
            }

            Database db = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                // Unlike the insert, this procedure reads the existing content id as an input and
                // returns no value.
                SqlCommand command = new SqlCommand("ISRM_spUpdateNotificationContent");
                command.CommandType = CommandType.StoredProcedure;

                //input parameters
                command.Parameters.Add("@name", SqlDbType.NVarChar, 100);
                command.Parameters.Add("@body", SqlDbType.NVarChar);
                command.Parameters.Add("@isBodyHtml", SqlDbType.NVarChar, 100);
                command.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                // @contentID keeps its default Input direction here, because the existing id
                // selects the row to update.
                command.Parameters.Add("@contentID", SqlDbType.Int);

                //assign parameter values
                command.Parameters["@contentID"].Value = content.ID;
                command.Parameters["@name"].Value = content.Name;
                command.Parameters["@body"].Value = content.Body;
                command.Parameters["@isBodyHtml"].Value = content.IsHtml;
                command.Parameters["@username"].Value = content.LastUpdatedBy;
                // The acting person id is sent in the same way as on insert, bound by name.
                command.Parameters.Add("@personID", SqlDbType.Int).Value = content.PersonID;

                //execute procedure
                db.ExecuteNonQuery(command);
            }
            catch (SqlException ex)
            {
                // This is the same database-message mapping used by every write method in this
                // class that runs a single command.
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }

        /// <summary>
        /// Deletes a notification content with the specified id.
        /// </summary>
        /// <param name="contentID">A content id.</param>
        public static void DeleteNotificationContent(int contentID, int personID)
        {

            // Ids of zero or below are rejected before any database call. For example, contentID 0
            // throws ArgumentNullException naming "contentID". personID is not checked.
            if (contentID <= 0)
            {
                throw new ArgumentNullException("contentID");
            }

      
            Database db = null;

            try
            {
                // The two arguments on the next call are bound positionally, so contentID and
                // personID must stay in the procedure's parameter order.
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //execute procedure
                db.ExecuteNonQuery("ISRM_spDeleteNotificationContent", contentID, personID);
            }
            catch (SqlException ex)
            {
                // Any text the delete procedure raises, for example for content still in use,
                // reaches the caller as an ArgumentException only if Messages knows that text.
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }

        /// <summary>
        /// Get a collection of all notification contents.
        /// </summary>
        /// <returns>List of NotificationContent objects.</returns>
        public static List<NotificationContent> GetNotificationContents()
        {
            // The list is created before the query, so a procedure that returns no rows yields an
            // empty list, never null.
            Database db = null;
            IDataReader reader = null;
            List<NotificationContent> contents = new List<NotificationContent>();

            try
            {
                //create db instance
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //execute procedure
                reader = db.ExecuteReader(CommandType.StoredProcedure, "ISRM_spGetNotificationContents");

                //read through records
                while (reader.Read())
                {
                    // Columns are read by position 0 to 6, so the procedure's column order is part
                    // of this method's contract. GetString and GetDateTime throw on a database
                    // null, which fails the whole call.
                    NotificationContent content = new NotificationContent();

                    //assign member values
                    content.ID = reader.GetInt32(0);
                    content.Name = reader.GetString(1);
                    content.Body = reader.GetString(2);
                    content.IsHtml = reader.GetBoolean(3);
                    content.LastUpdatedBy = reader.GetString(4);
                    content.LastUpdatedDate = reader.GetDateTime(5);
                    // NotificationsCount comes straight from column 6; this method does no
                    // counting of its own.
                    content.NotificationsCount = reader.GetInt32(6);

                    //add to list
                    contents.Add(content);


                }
            }
            catch
            {
                // Read errors are not mapped to database messages here; every exception is
                // rethrown as is after the finally block runs.
                throw;
            }
            finally
            {
                //cleanup
                if (reader != null)
                {
                    // The reader is closed in finally so that it is released even when mapping a
                    // row throws partway through the result.
                    reader.Close();
                    reader = null;
                }
                if (db != null)
                {
                    db = null;
                }
            }

            //return collection
            return contents;
        }


        /// <summary>
        /// Add a notification schedule to the database.
        /// </summary>
        /// <param name="notificationSchedule">NotificationSchedule object to add.</param>
        /// <returns>ScheduleID of the newly created schedule.</returns>
        public static int AddNotificationSchedule(NotificationSchedule notificationSchedule)
        {
            // The guards run in order: null schedule, then empty name, then no notifications. Each
            // throws ArgumentNullException with its own parameter name and message.
            if (notificationSchedule == null)
            {
                throw new ArgumentNullException("NotificationSchedule");
            }

            if (string.IsNullOrEmpty(notificationSchedule.Name))
            {
                throw new ArgumentNullException("Schedule Name", Messages.GetServiceMessage("ScheduleNameNotNull"));
            }

            // A schedule must carry at least one notification; a count of 0 is rejected before
            // validation and before any database work.
            if (notificationSchedule.Notifications.Count == 0)
            {
                throw new ArgumentNullException("Notifications Count", Messages.GetServiceMessage("ScheduleNotificationsNotValid"));
            }

            //validation
            ValidationResults results = Validation.Validate(notificationSchedule, new string[] { "NotificationScheduleBasicRules"});
            // Only the schedule-level rule set "NotificationScheduleBasicRules" is applied here.
            if (!results.IsValid)
            {
                throw new ArgumentException(Messages.GetServiceMessage("ScheduleValidationFailed"));
            }

            // The -1 is never returned, because every failure after this point throws.
            int scheduleID = -1;
            Database db = null;

            //create a connection that will be shared between transactions
            db = DatabaseFactory.CreateDatabase("ISRMDB");
            // db and the connection are created outside the try, so a configuration or
            // connection-creation failure propagates directly, without rollback or message
            // mapping. The cast requires ISRMDB to be a SQL Server database. The connection comes
            // back unopened.
            SqlConnection connection = (SqlConnection)db.CreateConnection();
            // transaction stays null until BeginTransaction succeeds; the catch block tests for
            // that, so a failure in Open skips the rollback.
            SqlTransaction transaction = null;

            try
            {
                //open connection
                connection.Open();

                //start transaction
                transaction = connection.BeginTransaction();

                // spInsertNotificationSchedule
                SqlCommand command = new SqlCommand("ISRM_spInsertNotificationSchedule", connection, transaction);
                // Every command below is built with the same connection and transaction. SqlClient
                // refuses to run a command on a connection that has a pending transaction unless
                // the command carries that transaction.
                command.CommandType = CommandType.StoredProcedure;

                //input parameters
                command.Parameters.Add("@name", SqlDbType.NVarChar, 100);
                command.Parameters.Add("@userID", SqlDbType.Int);
                command.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                command.Parameters.Add("@isDefault", SqlDbType.Bit);
                command.Parameters.Add("@scheduleID", SqlDbType.Int);

                //assign parameter values
                command.Parameters["@name"].Value = notificationSchedule.Name;
                // CreatedBy must be set on the schedule; only its ID is sent, as @userID.
                command.Parameters["@userID"].Value = notificationSchedule.CreatedBy.ID;
                command.Parameters["@username"].Value = notificationSchedule.LastUpdatedBy;
                // The default flag is sent as given, and no check is made against other default
                // schedules.
                command.Parameters["@isDefault"].Value = notificationSchedule.IsDefault;

                //assign output parameter values
                command.Parameters["@scheduleID"].Direction = ParameterDirection.Output;

                //execute procedure
                command.ExecuteNonQuery();

                //assign new values
                scheduleID = (int)command.Parameters["@scheduleID"].Value;

                //spInsertNotification
                foreach (Notification notification in notificationSchedule.Notifications)
                {
                    
                    // A new command is built for each notification because each call needs its own
                    // parameter values and output. The procedure runs inside the same transaction
                    // as the schedule insert.
                    SqlCommand notificationCommand = new SqlCommand("ISRM_spInsertOrUpdateNotification", connection, transaction);
                    notificationCommand.CommandType = CommandType.StoredProcedure;

                    //input parameters
                    notificationCommand.Parameters.Add("@scheduleID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@subject", SqlDbType.NVarChar, 255);
                    notificationCommand.Parameters.Add("@contentID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@isRecurring", SqlDbType.Bit);
                    notificationCommand.Parameters.Add("@frequencyTypeID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@frequency", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@dayOfWeek", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@dayOfMonth", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@isBeforeDueDate", SqlDbType.Bit);
                    notificationCommand.Parameters.Add("@occurances", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@notificationTypeID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                    notificationCommand.Parameters.Add("@notificationID", SqlDbType.Int);

                    //assign parameter values
                    notificationCommand.Parameters["@scheduleID"].Value = scheduleID;
                    notificationCommand.Parameters["@subject"].Value = notification.Subject;
                    // NotificationContent must be set, and its ID is expected to refer to an
                    // existing content row, such as one returned by AddNotificationContent.
                    notificationCommand.Parameters["@contentID"].Value = notification.NotificationContent.ID;
                    notificationCommand.Parameters["@isRecurring"].Value = notification.IsRecurring;
                    // The enum is zero based, while the stored frequency type id starts at one:
                    // enum value 0 is stored as 1 and value 2 as 3. The read methods subtract 1 to
                    // undo this.
                    notificationCommand.Parameters["@frequencyTypeID"].Value = (int)notification.FrequencyType + 1;
                    notificationCommand.Parameters["@frequency"].Value = notification.Frequency;
                    notificationCommand.Parameters["@dayOfWeek"].Value = notification.DayOfWeek;
                    notificationCommand.Parameters["@dayOfMonth"].Value = notification.DayOfMonth;
                    notificationCommand.Parameters["@isBeforeDueDate"].Value = notification.IsBeforeDueDate;
                    notificationCommand.Parameters["@occurances"].Value = notification.Occurances;
                    // Every notification is written with type id 1, whatever the Notification
                    // object holds.
                    notificationCommand.Parameters["@notificationTypeID"].Value = 1;
                    notificationCommand.Parameters["@username"].Value = notification.LastUpdatedBy;

                    //assign output parameter values
                    notificationCommand.Parameters["@notificationID"].Direction = ParameterDirection.Output;

                    //execute procedure
                    notificationCommand.ExecuteNonQuery();

                    //assign new values
                    notification.ID = (int)notificationCommand.Parameters["@notificationID"].Value;

                    //spInsertNotificationRecipient
                    foreach (NotificationRecipient recipient in notification.Recipients)
                    {
                        // Recipients are inserted after their notification, because each one needs
                        // the notification.ID that was just read back.
                        SqlCommand recipientCommand = new SqlCommand("ISRM_spInsertOrUpdateNotificationRecipient", connection, transaction);
                        recipientCommand.CommandType = CommandType.StoredProcedure;

                        //input parameters
                        recipientCommand.Parameters.Add("@notificationID", SqlDbType.Int);
                        recipientCommand.Parameters.Add("@recipientAddress", SqlDbType.NVarChar, 255);
                        recipientCommand.Parameters.Add("@recipientType", SqlDbType.Int);
                        recipientCommand.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                        recipientCommand.Parameters.Add("@recipientID", SqlDbType.Int);

                        //assign parameter values
                        recipientCommand.Parameters["@notificationID"].Value = notification.ID;
                        recipientCommand.Parameters["@recipientAddress"].Value = recipient.Address;
                        // recipient.Type is not sent; every recipient is written with type 1.
                        recipientCommand.Parameters["@recipientType"].Value = 1;
                        recipientCommand.Parameters["@username"].Value = recipient.LastUpdatedBy;

                        //assign output parameter values
                        recipientCommand.Parameters["@recipientID"].Direction = ParameterDirection.Output;

                        //execute procedure
                        recipientCommand.ExecuteNonQuery();

                    }

                }

                //commit transaction
                if (transaction != null)
                {
                    // The commit happens only after the schedule, all notifications and all
                    // recipients are written. A SqlException anywhere before this point rolls all
                    // of them back, so no partial schedule remains.
                    transaction.Commit();
                }


            }
            catch (SqlException ex)
            {
                //rollback transaction
                if (transaction != null)
                {
                    // Rollback runs before the error is mapped, so the rows from this call are
                    // undone whether the error is then translated or rethrown.
                    transaction.Rollback();
                }

                //get the db-specific error message
                int newLineIndex = ex.Message.IndexOf(Environment.NewLine);
                // A SqlException's Message joins the texts of all its errors with new lines, and
                // only the first line is looked up. For example, "KeyA" + NewLine + "KeyB" looks
                // up "KeyA"; a message without a new line is looked up whole.
                string message = Messages.GetDatabaseMessage(newLineIndex >= 0 ? ex.Message.Substring(0, newLineIndex) : ex.Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    // The bare throw rethrows the original exception with its stack trace after
                    // the rollback has run.
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (connection != null &&
                    connection.State == ConnectionState.Open)
                {
                    // The connection is closed only if it is open; if Open itself failed, State is
                    // not Open and this step is skipped.
                    connection.Close();
                    connection = null;
                }
                if (db != null)
                {
                    db = null;
                }
            }


            // Besides the new schedule id, the caller's Notification objects now hold their new
            // ids, because the loop wrote each returned id back into notification.ID.
            return scheduleID;
        }

        /// <summary>
        /// Update a notification schedule in the database.
        /// </summary>
        /// <param name="notificationSchedule">NotificationSchedule object to add.</param>
        public static void UpdateNotificationSchedule(NotificationSchedule notificationSchedule)
        {
            // The same guards and schedule rule set as in AddNotificationSchedule apply, in the
            // same order.
            if (notificationSchedule == null)
            {
                throw new ArgumentNullException("NotificationSchedule");
            }

            if (string.IsNullOrEmpty(notificationSchedule.Name))
            {
                throw new ArgumentNullException("Schedule Name", Messages.GetServiceMessage("ScheduleNameNotNull"));
            }

            if (notificationSchedule.Notifications.Count == 0)
            {
                throw new ArgumentNullException("Notifications Count", Messages.GetServiceMessage("ScheduleNotificationsNotValid"));
            }

            //validation
            ValidationResults results = Validation.Validate(notificationSchedule, new string[] { "NotificationScheduleBasicRules" });
            if (!results.IsValid)
            {
                throw new ArgumentException(Messages.GetServiceMessage("ScheduleValidationFailed"));
            }

            // Each notification is also checked against "NotificationBasicRules" before any
            // database work. The first invalid one rejects the whole update with a fixed message,
            // not a resource message.
            foreach (Notification notification in notificationSchedule.Notifications)
            {
                results = Validation.Validate(notification, new string[] { "NotificationBasicRules" });
                if (!results.IsValid)
                {
                    throw new ArgumentException("Notification Schedule contains invalid data.");
                }
            }

            Database db = null;

            //create a connection that will be shared between transactions
            db = DatabaseFactory.CreateDatabase("ISRMDB");
            // As in the add method, one connection is shared by all the commands, and setup
            // failures here bypass rollback and message mapping.
            SqlConnection connection = (SqlConnection)db.CreateConnection();
            SqlTransaction transaction = null;

            try
            {
                //open connection
                connection.Open();

                //start transaction
                transaction = connection.BeginTransaction();

                // spUpdateNotificationSchedule
                SqlCommand command = new SqlCommand("ISRM_spUpdateNotificationSchedule", connection, transaction);
                command.CommandType = CommandType.StoredProcedure;

                //input parameters
                command.Parameters.Add("@name", SqlDbType.NVarChar, 100);
                command.Parameters.Add("@userID", SqlDbType.Int);
                command.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                command.Parameters.Add("@isDefault", SqlDbType.Bit);
                command.Parameters.Add("@scheduleID", SqlDbType.Int);

                //assign parameter values
                command.Parameters["@name"].Value = notificationSchedule.Name;
                command.Parameters["@userID"].Value = notificationSchedule.CreatedBy.ID;
                command.Parameters["@username"].Value = notificationSchedule.LastUpdatedBy;
                command.Parameters["@isDefault"].Value = notificationSchedule.IsDefault;
                // @scheduleID is an input here: notificationSchedule.ID must identify an existing
                // schedule.
                command.Parameters["@scheduleID"].Value = notificationSchedule.ID;

                //execute procedure
                command.ExecuteNonQuery();

                //delete all notifications for this schedule to they can be re-added below
                SqlCommand deleteNotifications = new SqlCommand("ISRM_spDeleteAllNotifications", connection, transaction);
                // Deleting every notification and then re-inserting them replaces the schedule's
                // notifications wholesale. Because this runs inside the transaction, a failure
                // while re-inserting rolls the delete back too, and the old notifications remain.
                deleteNotifications.CommandType = CommandType.StoredProcedure;

                //input parameters
                deleteNotifications.Parameters.Add("@scheduleID", SqlDbType.Int);

                //assign parameter values
                deleteNotifications.Parameters["@scheduleID"].Value = notificationSchedule.ID;

                //execute procedure
                deleteNotifications.ExecuteNonQuery();


                //spInsertNotification
                foreach (Notification notification in notificationSchedule.Notifications)
                {

                    // The insert-or-update procedure and its parameter set are the same ones used
                    // by AddNotificationSchedule, and the schedule id comes from the object rather
                    // than from an output.
                    SqlCommand notificationCommand = new SqlCommand("ISRM_spInsertOrUpdateNotification", connection, transaction);
                    notificationCommand.CommandType = CommandType.StoredProcedure;

                    //input parameters
                    notificationCommand.Parameters.Add("@scheduleID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@subject", SqlDbType.NVarChar, 255);
                    notificationCommand.Parameters.Add("@contentID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@isRecurring", SqlDbType.Bit);
                    notificationCommand.Parameters.Add("@frequencyTypeID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@frequency", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@dayOfWeek", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@dayOfMonth", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@isBeforeDueDate", SqlDbType.Bit);
                    notificationCommand.Parameters.Add("@occurances", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@notificationTypeID", SqlDbType.Int);
                    notificationCommand.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                    notificationCommand.Parameters.Add("@notificationID", SqlDbType.Int);

                    //assign parameter values
                    notificationCommand.Parameters["@scheduleID"].Value = notificationSchedule.ID;
                    notificationCommand.Parameters["@subject"].Value = notification.Subject;
                    notificationCommand.Parameters["@contentID"].Value = notification.NotificationContent.ID;
                    notificationCommand.Parameters["@isRecurring"].Value = notification.IsRecurring;
                    // This applies the same +1 offset as on insert, so an enum value of 1 is
                    // stored as 2.
                    notificationCommand.Parameters["@frequencyTypeID"].Value = (int)notification.FrequencyType + 1;
                    notificationCommand.Parameters["@frequency"].Value = notification.Frequency;
                    notificationCommand.Parameters["@dayOfWeek"].Value = notification.DayOfWeek;
                    notificationCommand.Parameters["@dayOfMonth"].Value = notification.DayOfMonth;
                    notificationCommand.Parameters["@isBeforeDueDate"].Value = notification.IsBeforeDueDate;
                    notificationCommand.Parameters["@occurances"].Value = notification.Occurances;
                    notificationCommand.Parameters["@notificationTypeID"].Value = 1;
                    notificationCommand.Parameters["@username"].Value = notification.LastUpdatedBy;

                    //assign output parameter values
                    notificationCommand.Parameters["@notificationID"].Direction = ParameterDirection.Output;

                    //execute procedure
                    notificationCommand.ExecuteNonQuery();

                    //assign new values
                    notification.ID = (int)notificationCommand.Parameters["@notificationID"].Value;

                    //spInsertNotificationRecipient
                    foreach (NotificationRecipient recipient in notification.Recipients)
                    {
                        // Each recipient is written against the notification id just returned by
                        // the preceding notification insert.
                        SqlCommand recipientCommand = new SqlCommand("ISRM_spInsertOrUpdateNotificationRecipient", connection, transaction);
                        recipientCommand.CommandType = CommandType.StoredProcedure;

                        //input parameters
                        recipientCommand.Parameters.Add("@notificationID", SqlDbType.Int);
                        recipientCommand.Parameters.Add("@recipientAddress", SqlDbType.NVarChar, 255);
                        recipientCommand.Parameters.Add("@recipientType", SqlDbType.Int);
                        recipientCommand.Parameters.Add("@username", SqlDbType.NVarChar, 50);
                        recipientCommand.Parameters.Add("@recipientID", SqlDbType.Int);

                        //assign parameter values
                        recipientCommand.Parameters["@notificationID"].Value = notification.ID;
                        recipientCommand.Parameters["@recipientAddress"].Value = recipient.Address;
                        recipientCommand.Parameters["@recipientType"].Value = 1;
                        recipientCommand.Parameters["@username"].Value = recipient.LastUpdatedBy;
                        // Unlike the add method, @recipientID is an input here, so the procedure
                        // receives the recipient's existing id; no id is read back.
                        recipientCommand.Parameters["@recipientID"].Value = recipient.ID;

                        //execute procedure
                        recipientCommand.ExecuteNonQuery();

                    }

                }

                //commit transaction
                if (transaction != null)
                {
                    // The schedule update, the delete of the old notifications and all the inserts
                    // become visible together at this commit.
                    transaction.Commit();
                }


            }
            catch (SqlException ex)
            {
                //rollback transaction
                if (transaction != null)
                {
                    // Rolling back here restores the schedule row and the notifications removed by
                    // ISRM_spDeleteAllNotifications.
                    transaction.Rollback();
                }

                //get the db-specific error message
                int newLineIndex = ex.Message.IndexOf(Environment.NewLine);
                // Only the first line of the message is looked up, exactly as in
                // AddNotificationSchedule.
                string message = Messages.GetDatabaseMessage(newLineIndex >= 0 ? ex.Message.Substring(0, newLineIndex) : ex.Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (connection != null &&
                    connection.State == ConnectionState.Open)
                {
                    // Closing here also ends the connection's use by this method, and the
                    // connection reference is cleared with it.
                    connection.Close();
                    connection = null;
                }
                if (db != null)
                {
                    db = null;
                }
            }
        }


        /// <summary>
        /// Deletes a notification schedule with the specified id.
        /// </summary>
        /// <param name="notificationScheduleID">A notification schedule id.</param>
        public static void DeleteNotificationSchedule(int notificationScheduleID, int personID)
        {

            // A schedule id of zero or less is rejected before any database call; personID is
            // passed through unchecked.
            if (notificationScheduleID <= 0)
            {
                throw new ArgumentNullException("notificationScheduleID");
            }


            Database db = null;

            try
            {
                // The delete then runs as a single procedure call, with its arguments bound
                // positionally.
                db = DatabaseFactory.CreateDatabase("ISRMDB");
            
                //execute procedure
                db.ExecuteNonQuery("ISRM_spDeleteNotificationSchedule", notificationScheduleID, personID);
            }
            catch (SqlException ex)
            {
                // A known message raised by the delete procedure reaches the caller as an
                // ArgumentException; anything else is rethrown.
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }


        /// <summary>
        /// Sets a particular notification schedule as the default.
        /// </summary>
        /// <param name="notificationScheduleID">Notification Schedule to make the default.</param>
        /// <param name="username">Person setting the schedule.</param>
        public static void SetDefaultNotificationSchedule(int notificationScheduleID, string username, int personID)
        {

            // Only the id is checked; username and personID go to the procedure as given, in this
            // positional order.
            if (notificationScheduleID <= 0)
            {
                throw new ArgumentNullException("notificationScheduleID");
            }


            Database db = null;

            try
            {
                // Whatever else happens to the other schedules' default flags is up to the
                // procedure; this method makes the single call.
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                
                //execute procedure
                db.ExecuteNonQuery("ISRM_spSetDefaultNotificationSchedule",
                    notificationScheduleID, username, personID);
            }
            catch (SqlException ex)
            {
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }

        /// <summary>
        /// Gets the default notification schedule.
        /// </summary>
        /// <returns>NotificationScheduleID or 0 if not found.</returns>
        public static int GetDefaultNotificationSchedule()
        {
            // No input is needed: the procedure alone decides which schedule is the default.
            Database db = null;
            try
            {
                //create db instance
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //create command
                SqlCommand command = new SqlCommand("ISRM_spGetDefaultNotificationSchedule");
                // ExecuteScalar returns the first column of the first row and ignores any other
                // rows or columns.
                command.CommandType = CommandType.StoredProcedure;

                //execute procedure
                object result = db.ExecuteScalar(command);

                //return value
                if (result != null)
                {
                    // Unboxing to int needs the column to arrive as a SQL int.
                    return (int)result;
                }
                else
                {
                    return 0;
                }
                            
            }
            catch (SqlException ex)
            {
                string message = Messages.GetDatabaseMessage(ex.Errors[0].Message);
                if (!string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException(message);
                }
                else
                {
                    throw;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (db != null)
                {
                    db = null;
                }
            }
        }


        /// <summary>
        /// Get a collection of all NotificationScheudles that are associated with a User.
        /// </summary>
        /// <param name="userID">User person ID.</param>
        /// <returns>Collection of NotificationSchedule objects.</returns>
        public static ICollection<NotificationSchedule> GetNotificationSchedules(int userID)
        {
            // The list is created up front, so a user with no schedules gets an empty collection
            // rather than null.
            Database db = null;
            IDataReader reader = null;
            List<NotificationSchedule> notificationSchedules = new List<NotificationSchedule>();

            try
            {
                //create db instance
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //execute procedure
                reader = db.ExecuteReader("ISRM_spGetNotificationSchedulesByUser", userID);

                //read through records
                while (reader.Read())
                {
                    // Only summary fields are filled, from columns 0 to 7. Notifications are not
                    // loaded here; GetNotificationSchedule(int) does that.
                    NotificationSchedule notificationSchedule = new NotificationSchedule();

                    //assign member values
                    notificationSchedule.ID = reader.GetInt32(0);
                    notificationSchedule.Name = reader.GetString(1);
                    notificationSchedule.IsDefault = reader.GetBoolean(2);
                    notificationSchedule.LastUpdatedBy = reader.GetString(3);
                    notificationSchedule.LastUpdatedDate = reader.GetDateTime(4);
                    // CreatedBy is built from columns 5 and 6, which hold the creator's id and
                    // name, and the rest of the User stays at its defaults.
                    notificationSchedule.CreatedBy = new User();
                    notificationSchedule.CreatedBy.ID = reader.GetInt32(5);
                    notificationSchedule.CreatedBy.Name = reader.GetString(6);
                    // TaskCount is taken from column 7 as the procedure computes it.
                    notificationSchedule.TaskCount = reader.GetInt32(7);

                    //add to list
                    notificationSchedules.Add(notificationSchedule);

                }
            }
            catch
            {
                // Unlike the write methods, read errors are rethrown without any database-message
                // mapping.
                throw;
            }
            finally
            {
                //cleanup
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

            //return collection
            return notificationSchedules;
        }

        /// <summary>
        /// Get a collection of all NotificationScheudles in the system. 
        /// </summary>
        /// <returns></returns>
        public static ICollection<NotificationSchedule> GetNotificationSchedules()
        {
            // This overload takes no user filter but expects the same eight-column layout as the
            // user overload, so both procedures must keep the same column order.
            Database db = null;
            IDataReader reader = null;
            List<NotificationSchedule> notificationSchedules = new List<NotificationSchedule>();

            try
            {
                //create db instance
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //execute procedure
                reader = db.ExecuteReader("ISRM_spGetNotificationSchedules");

                //read through records
                while (reader.Read())
                {
                    // Rows map in the same way as GetNotificationSchedules(int userID).
                    NotificationSchedule notificationSchedule = new NotificationSchedule();

                    //assign member values
                    notificationSchedule.ID = reader.GetInt32(0);
                    notificationSchedule.Name = reader.GetString(1);
                    notificationSchedule.IsDefault = reader.GetBoolean(2);
                    notificationSchedule.LastUpdatedBy = reader.GetString(3);
                    notificationSchedule.LastUpdatedDate = reader.GetDateTime(4);
                    notificationSchedule.CreatedBy = new User();
                    notificationSchedule.CreatedBy.ID = reader.GetInt32(5);
                    notificationSchedule.CreatedBy.Name = reader.GetString(6);
                    notificationSchedule.TaskCount = reader.GetInt32(7);

                    //add to list
                    notificationSchedules.Add(notificationSchedule);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (reader != null)
                {
                    // The reader is closed even if a row fails to map, for example when a string
                    // column is null.
                    reader.Close();
                    reader = null;
                }
                if (db != null)
                {
                    db = null;
                }
            }

            //return collection
            return notificationSchedules;
        }

        /// <summary>
        /// Gets a notification schedule along with its notifications.
        /// </summary>
        /// <returns>NotificationSchedule.</returns>
        public static NotificationSchedule GetNotificationSchedule(int scheduleID)
        {
            // The schedule stays null unless the first procedure returns a row, so callers get
            // null for an unknown scheduleID.
            NotificationSchedule notificationSchedule = null;
            Database db = null;
            IDataReader reader = null;
            IDataReader notificationsReader = null;

            try
            {
                //create db instance
                db = DatabaseFactory.CreateDatabase("ISRMDB");

                //execute procedure
                notificationsReader = db.ExecuteReader("ISRM_spGetNotificationSchedule", scheduleID);

                // Each schedule row creates a new object, so if more than one row came back, the
                // last one would be returned.
                while (notificationsReader.Read())
                {
                    notificationSchedule = new NotificationSchedule();

                    //assign member values
                    notificationSchedule.ID = notificationsReader.GetInt32(0);
                    notificationSchedule.Name = notificationsReader.GetString(1);
                    notificationSchedule.IsDefault = notificationsReader.GetBoolean(2);
                    notificationSchedule.LastUpdatedBy = notificationsReader.GetString(3);
                    notificationSchedule.LastUpdatedDate = notificationsReader.GetDateTime(4);
                    notificationSchedule.CreatedBy = new User();
                    notificationSchedule.CreatedBy.ID = notificationsReader.GetInt32(5);
                    notificationSchedule.CreatedBy.Name = notificationsReader.GetString(6);
                    notificationSchedule.TaskCount = notificationsReader.GetInt32(7);

                    // The schedule's notification collection is replaced with a new empty one
                    // before it is filled from the second query.
                    notificationSchedule.Notifications = new Collection<Notification>();

                    //execute procedure
                    reader = db.ExecuteReader("ISRM_spGetNotifications", scheduleID);
                    while (reader.Read())
                    {
                        //read in notifications
                        Notification notification = new Notification();

                        //assign member values
                        notification.ID = reader.GetInt32(0);
                        notification.Subject = reader.GetString(1);
                        notification.NotificationContent = new NotificationContent();
                        notification.NotificationContent.ID = reader.GetInt32(2);
                        notification.IsRecurring = reader.GetBoolean(3);
                        // Subtracting 1 undoes the +1 applied on write: a stored id of 1 becomes
                        // enum value 0 and 3 becomes 2.
                        notification.FrequencyType = (FrequencyType)(reader.GetInt32(4) - 1);
                        notification.Frequency = reader.GetInt32(5);
                        // Day of week is cast directly, with no offset, unlike frequency type.
                        notification.DayOfWeek = (DaysOfWeek)reader.GetInt32(6);
                        notification.DayOfMonth = reader.GetInt32(7);
                        notification.IsBeforeDueDate = reader.GetBoolean(8);
                        notification.Occurances = reader.GetInt32(9);
                        notification.Recipients = new Collection<NotificationRecipient>();

                        //read in one recipient for now, this is how we designed it in the db instead of another table for each notification type type
                        NotificationRecipient recipient = new NotificationRecipient();
                        // Columns 10 to 14 describe the single recipient joined onto this
                        // notification row, so each row yields exactly one recipient.
                        recipient.ID = reader.GetInt32(10);
                        recipient.Address = reader.GetString(11);
                        // Column 12 goes into Type as stored; the write methods in this class
                        // always store 1 there.
                        recipient.Type = reader.GetInt32(12);
                        recipient.LastUpdatedBy = reader.GetString(13);
                        recipient.LastUpdatedDate = reader.GetDateTime(14);

                        //add to list
                        notification.Recipients.Add(recipient);

                        // The notification's own audit columns follow the recipient columns, at 15
                        // and 16, so inserting a column before them would shift every later
                        // ordinal.
                        notification.LastUpdatedBy = reader.GetString(15);
                        notification.LastUpdatedDate = reader.GetDateTime(16);
                        
                        //add notification to schedule
                        notificationSchedule.Notifications.Add(notification);

                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                //cleanup
                if (notificationsReader != null)
                {
                    // Both readers are closed independently in finally, so either can be released
                    // even if the other was never opened.
                    notificationsReader.Close();
                    notificationsReader = null;
                }

                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                // Only the reference is cleared; the readers' connections were released when they
                // were closed above.
                if (db != null)
                {
                    db = null;
                }
            }
            
            //return schedule
            return notificationSchedule;
        }


        /// <summary>
        /// Get Notification contents along with the notifications that are associated with a particular entity.
        /// </summary>
        /// <returns></returns>
        public static List<Notification> GetAssignedNotifications()
        {
            // The list is created first, so an empty result returns an empty list.
            List<Notification> notifications = new List<Notification>();
            Database db = null;
            IDataReader reader = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                // The procedure takes no arguments and returns rows with the same 0 to 16 layout
                // as ISRM_spGetNotifications, plus column 17.
                reader = db.ExecuteReader("ISRM_spGetAssignedNotifications");
                // Each row becomes its own Notification with one recipient; rows are not grouped
                // by notification id.
                while (reader.Read())
                {
                    //read in notifications
                    Notification notification = new Notification();

                    //assign member values
                    notification.ID = reader.GetInt32(0);
                    notification.Subject = reader.GetString(1);
                    notification.NotificationContent = new NotificationContent();
                    notification.NotificationContent.ID = reader.GetInt32(2);
                    notification.IsRecurring = reader.GetBoolean(3);
                    // The same -1 offset as in the other read methods maps the stored frequency
                    // type id back to the zero-based enum.
                    notification.FrequencyType = (FrequencyType)(reader.GetInt32(4) - 1);
                    notification.Frequency = reader.GetInt32(5);
                    notification.DayOfWeek = (DaysOfWeek)reader.GetInt32(6);
                    notification.DayOfMonth = reader.GetInt32(7);
                    notification.IsBeforeDueDate = reader.GetBoolean(8);
                    notification.Occurances = reader.GetInt32(9);
                    // A fresh recipient collection holds just the one recipient carried by this
                    // row.
                    notification.Recipients = new Collection<NotificationRecipient>();
                    
                    //read in one recipient for now, this is how we designed it in the db instead of another table for each notification type type
                    NotificationRecipient recipient = new NotificationRecipient();
                    recipient.ID = reader.GetInt32(10);
                    recipient.Address = reader.GetString(11);
                    recipient.Type = reader.GetInt32(12);
                    recipient.LastUpdatedBy = reader.GetString(13);
                    recipient.LastUpdatedDate = reader.GetDateTime(14);

                    //add to list
                    notification.Recipients.Add(recipient);

                    //other fields we are reading in
                    notification.LastUpdatedBy = reader.GetString(15);
                    notification.LastUpdatedDate = reader.GetDateTime(16);
                    // GetDateTime throws on a database null, so every row must have a date in
                    // column 17 or the whole read fails.
                    notification.LastProcessedDate = reader.GetDateTime(17);

                    //add notification to collection
                    notifications.Add(notification);
                                                          
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // This cleanup matches the other readers: close the reader first, then drop the
                // Database reference.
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

            return notifications;
        }


        /// <summary>
        /// Get a dictionary of notification/users that are associated with a list of notifications.
        /// </summary>
        /// <param name="notificationIDs"></param>
        /// <returns></returns>
        public static Dictionary<int, List<int>> GetNotificationsUsers(string notificationIDs)
        {
            // An empty result gives an empty dictionary, never null.
            Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
            Database db = null;
            IDataReader reader = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                // notificationIDs is passed unchanged as the procedure's single argument, and its
                // format is whatever that procedure parses.
                reader = db.ExecuteReader("ISRM_spGetUniqueNotificationUsers", notificationIDs);
                // Rows are grouped by column 0, collecting the column 1 values. For example, rows
                // (5,10), (5,11) and (7,10) give {5: [10, 11], 7: [10]}. A repeated pair is added
                // twice, because List allows duplicates.
                while (reader.Read())
                {
                    //read in values

                    //make sure the dictionary key exists first
                    if (!dictionary.ContainsKey(reader.GetInt32(0)))
                    {
                        //doesnt contain key, so add it
                        dictionary.Add(reader.GetInt32(0), new List<int>());
                    }

                    //now add the value
                    dictionary[reader.GetInt32(0)].Add(reader.GetInt32(1));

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

            // Keys appear once each; the order of values in each list follows the row order of the
            // result.
            return dictionary;

        }

        /// <summary>
        /// Gets a collection of NotificationContent that belong to certain notification IDs.
        /// </summary>
        /// <param name="notificationIDs"></param>
        /// <returns></returns>
        public static ICollection<NotificationContent> GetUniqueNotificationContents(string notificationIDs)
        {
            // This uses the same argument string format as GetNotificationsUsers, since both
            // procedures receive notificationIDs unchanged.
            Database db = null;
            IDataReader reader = null;
            List<NotificationContent> contents = new List<NotificationContent>();
            
            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                reader = db.ExecuteReader("ISRM_spGetUniqueNotificationContents", notificationIDs);
                while (reader.Read())
                {
                    // Only columns 0 to 3 are read: ID, Name, Body and IsHtml. The audit fields
                    // and NotificationsCount keep their defaults.
                    NotificationContent content = new NotificationContent();

                    content.ID = reader.GetInt32(0);
                    content.Name = reader.GetString(1);
                    content.Body = reader.GetString(2);
                    content.IsHtml = reader.GetBoolean(3);

                    contents.Add(content);
                }
                                
            }
            catch
            {
                // Errors are rethrown unchanged, without any database-message mapping, as in the
                // other read methods.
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

            return contents;

        }

        /// <summary>
        /// Gets an individual notification object given a notification ID.
        /// </summary>
        /// <param name="notificationID"></param>
        public static Notification GetNotification(int notificationID)
        {
            // The Notification is created before the query, so an id with no row returns an empty
            // Notification object, not null, unlike GetNotificationSchedule.
            Notification notification = new Notification();
            Database db = null;
            IDataReader reader = null;

            try
            {
                db = DatabaseFactory.CreateDatabase("ISRMDB");
                reader = db.ExecuteReader("ISRM_spGetNotification", notificationID);
                // Each row overwrites the same object, so if the procedure returned several rows,
                // the values from the last one would be kept.
                while (reader.Read())
                {
                    //read in notifications
                    notification.ID = reader.GetInt32(0);
                    notification.Subject = reader.GetString(1);
                    notification.NotificationContent = new NotificationContent();
                    notification.NotificationContent.ID = reader.GetInt32(2);
                    notification.IsRecurring = reader.GetBoolean(3);
                    // The stored frequency type id is converted back with the same -1 offset:
                    // stored 2 becomes enum value 1.
                    notification.FrequencyType = (FrequencyType)(reader.GetInt32(4) - 1);
                    notification.Frequency = reader.GetInt32(5);
                    notification.DayOfWeek = (DaysOfWeek)reader.GetInt32(6);
                    notification.DayOfMonth = reader.GetInt32(7);
                    notification.IsBeforeDueDate = reader.GetBoolean(8);
                    notification.Occurances = reader.GetInt32(9);
                    // Recipients is rebuilt on every row, so the result holds only the recipient
                    // from the last row read.
                    notification.Recipients = new Collection<NotificationRecipient>();

                    //read in one recipient for now, this is how we designed it in the db instead of another table for each notification type type
                    NotificationRecipient recipient = new NotificationRecipient();
                    recipient.ID = reader.GetInt32(10);
                    recipient.Address = reader.GetString(11);
                    recipient.Type = reader.GetInt32(12);
                    recipient.LastUpdatedBy = reader.GetString(13);
                    recipient.LastUpdatedDate = reader.GetDateTime(14);

                    //add to list
                    notification.Recipients.Add(recipient);

                    // The notification's audit fields are read from columns 15 and 16, after the
                    // recipient's; there is no processed date in this result, unlike
                    // GetAssignedNotifications.
                    notification.LastUpdatedBy = reader.GetString(15);
                    notification.LastUpdatedDate = reader.GetDateTime(16);
                    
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
                    // The reader is closed here even when the id matched nothing or a column
                    // failed to convert.
                    reader.Close();
                    reader = null;
                }

                if (db != null)
                {
                    db = null;
                }
            }

            //return collection
            return notification;
        }

    }
}

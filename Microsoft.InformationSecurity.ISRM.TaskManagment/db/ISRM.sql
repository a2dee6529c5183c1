-- ISRM database of the notification data classes (Notifications.cs, Tasks), for MariaDB 10.11
-- behind the SQL Server stand-in: each ISRM_sp... procedure here answers the SqlClient call of the
-- same name. Load (repeatably) with: mariadb -uisrm -pisrm -h127.0.0.1 < ISRM.sql
-- Procedure parameters carry the callers' names (name, scheduleID, ...) and MariaDB lets a parameter
-- hide a column of the same name, so every column below is qualified by its table alias.
-- Counts come from the INT functions ISRM_fn... (COUNT(*) alone would arrive as BIGINT).

CREATE DATABASE IF NOT EXISTS ISRM CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE ISRM;

-- Persons and tasks are written by no procedure: insert them with plain SQL.
CREATE TABLE IF NOT EXISTS ISRM_Person (
  PersonID     INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  FullName     VARCHAR(200) NOT NULL,
  EmailAddress VARCHAR(255) NOT NULL DEFAULT ''
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ISRM_NotificationContent (
  ContentID           INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Name                VARCHAR(100) NOT NULL UNIQUE,
  Body                TEXT NOT NULL,
  IsHtml              BOOLEAN NOT NULL DEFAULT 0,
  LastUpdatedBy       VARCHAR(50) NOT NULL DEFAULT '',
  LastUpdatedPersonID INT NULL,
  LastUpdatedDate     DATETIME NOT NULL
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ISRM_NotificationSchedule (
  ScheduleID          INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Name                VARCHAR(100) NOT NULL UNIQUE,
  IsDefault           BOOLEAN NOT NULL DEFAULT 0,
  CreatedByPersonID   INT NOT NULL,
  LastUpdatedBy       VARCHAR(50) NOT NULL DEFAULT '',
  LastUpdatedPersonID INT NULL,
  LastUpdatedDate     DATETIME NOT NULL
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ISRM_Task (
  TaskID             INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Title              VARCHAR(255) NOT NULL,
  Status             VARCHAR(50) NOT NULL DEFAULT '',
  DueDate            DATETIME NOT NULL,
  AssignedToPersonID INT NULL,
  ScheduleID         INT NULL,
  KEY (AssignedToPersonID),
  KEY (ScheduleID)
) ENGINE=InnoDB;

-- FrequencyTypeID = FrequencyType enum + 1 (Daily=1, Weekly=2, Monthly=3); DayOfWeek = flags (Sunday=1 .. Saturday=64).
CREATE TABLE IF NOT EXISTS ISRM_Notification (
  NotificationID     INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ScheduleID         INT NOT NULL,
  Subject            VARCHAR(255) NOT NULL DEFAULT '',
  ContentID          INT NOT NULL,
  IsRecurring        BOOLEAN NOT NULL DEFAULT 0,
  FrequencyTypeID    INT NOT NULL DEFAULT 1,
  Frequency          INT NOT NULL DEFAULT 0,
  DayOfWeek          INT NOT NULL DEFAULT 0,
  DayOfMonth         INT NOT NULL DEFAULT 0,
  IsBeforeDueDate    BOOLEAN NOT NULL DEFAULT 0,
  Occurances         INT NOT NULL DEFAULT 0,
  NotificationTypeID INT NOT NULL DEFAULT 1,
  LastUpdatedBy      VARCHAR(50) NOT NULL DEFAULT '',
  LastUpdatedDate    DATETIME NOT NULL,
  FOREIGN KEY (ScheduleID) REFERENCES ISRM_NotificationSchedule (ScheduleID),
  FOREIGN KEY (ContentID) REFERENCES ISRM_NotificationContent (ContentID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ISRM_NotificationRecipient (
  RecipientID      INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NotificationID   INT NOT NULL,
  RecipientAddress VARCHAR(255) NOT NULL DEFAULT '',
  RecipientType    INT NOT NULL DEFAULT 1,
  LastUpdatedBy    VARCHAR(50) NOT NULL DEFAULT '',
  LastUpdatedDate  DATETIME NOT NULL,
  FOREIGN KEY (NotificationID) REFERENCES ISRM_Notification (NotificationID)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS ISRM_ProcessedNotification (
  ProcessedNotificationID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  NotificationID          INT NOT NULL,
  ProcessedDate           DATETIME NOT NULL,
  FOREIGN KEY (NotificationID) REFERENCES ISRM_Notification (NotificationID)
) ENGINE=InnoDB;

-- A notification with its first recipient, in the reader order of Notifications.cs (columns 0-16).
CREATE OR REPLACE VIEW ISRM_NotificationWithRecipient AS
SELECT n.NotificationID AS ID, n.Subject, n.ContentID, n.IsRecurring, n.FrequencyTypeID,
       n.Frequency, n.DayOfWeek, n.DayOfMonth, n.IsBeforeDueDate, n.Occurances,
       r.RecipientID, r.RecipientAddress, r.RecipientType,
       r.LastUpdatedBy AS RecipientLastUpdatedBy, r.LastUpdatedDate AS RecipientLastUpdatedDate,
       n.LastUpdatedBy, n.LastUpdatedDate, n.ScheduleID
FROM ISRM_Notification n
JOIN ISRM_NotificationRecipient r
  ON r.RecipientID = (SELECT MIN(r1.RecipientID) FROM ISRM_NotificationRecipient r1
                      WHERE r1.NotificationID = n.NotificationID);

DELIMITER //

-- Number of tasks assigned to a schedule, as INT.
DROP FUNCTION IF EXISTS ISRM_fnScheduleTaskCount //
CREATE FUNCTION ISRM_fnScheduleTaskCount(scheduleID INT) RETURNS INT READS SQL DATA
  RETURN (SELECT COUNT(*) FROM ISRM_Task t WHERE t.ScheduleID = scheduleID) //

-- Number of notifications using a template, as INT.
DROP FUNCTION IF EXISTS ISRM_fnContentNotificationCount //
CREATE FUNCTION ISRM_fnContentNotificationCount(contentID INT) RETURNS INT READS SQL DATA
  RETURN (SELECT COUNT(*) FROM ISRM_Notification n WHERE n.ContentID = contentID) //

-- Templates ------------------------------------------------------------------------------------

-- Adds a template; isBodyHtml is the text 'True'/'False'; returns its id in contentID.
DROP PROCEDURE IF EXISTS ISRM_spInsertNotificationContent //
CREATE PROCEDURE ISRM_spInsertNotificationContent(IN name VARCHAR(100), IN body TEXT,
  IN isBodyHtml VARCHAR(100), IN username VARCHAR(50), OUT contentID INT, IN personID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ISRM_NotificationContent c WHERE c.Name = name) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10201';
  END IF;
  INSERT INTO ISRM_NotificationContent (Name, Body, IsHtml, LastUpdatedBy, LastUpdatedPersonID, LastUpdatedDate)
  VALUES (name, body, (isBodyHtml = 'True'), username, personID, NOW());
  SET contentID = LAST_INSERT_ID();
END //

-- Updates a template.
DROP PROCEDURE IF EXISTS ISRM_spUpdateNotificationContent //
CREATE PROCEDURE ISRM_spUpdateNotificationContent(IN name VARCHAR(100), IN body TEXT,
  IN isBodyHtml VARCHAR(100), IN username VARCHAR(50), IN contentID INT, IN personID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_NotificationContent c WHERE c.ContentID = contentID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10202';
  END IF;
  IF EXISTS (SELECT 1 FROM ISRM_NotificationContent c WHERE c.Name = name AND c.ContentID <> contentID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10201';
  END IF;
  UPDATE ISRM_NotificationContent c
     SET c.Name = name, c.Body = body, c.IsHtml = (isBodyHtml = 'True'),
         c.LastUpdatedBy = username, c.LastUpdatedPersonID = personID, c.LastUpdatedDate = NOW()
   WHERE c.ContentID = contentID;
END //

-- Deletes a template that no notification uses.
DROP PROCEDURE IF EXISTS ISRM_spDeleteNotificationContent //
CREATE PROCEDURE ISRM_spDeleteNotificationContent(IN contentID INT, IN personID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.ContentID = contentID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10203';
  END IF;
  DELETE c FROM ISRM_NotificationContent c WHERE c.ContentID = contentID;
END //

-- All templates: ID, Name, Body, IsHtml, LastUpdatedBy, LastUpdatedDate, NotificationsCount.
DROP PROCEDURE IF EXISTS ISRM_spGetNotificationContents //
CREATE PROCEDURE ISRM_spGetNotificationContents()
  SELECT c.ContentID AS ID, c.Name, c.Body, c.IsHtml, c.LastUpdatedBy, c.LastUpdatedDate,
         ISRM_fnContentNotificationCount(c.ContentID) AS NotificationsCount
  FROM ISRM_NotificationContent c ORDER BY c.Name //

-- The distinct templates used by the notifications in the list "3,5,8,": ID, Name, Body, IsHtml.
DROP PROCEDURE IF EXISTS ISRM_spGetUniqueNotificationContents //
CREATE PROCEDURE ISRM_spGetUniqueNotificationContents(IN notificationIDs TEXT)
  SELECT c.ContentID AS ID, c.Name, c.Body, c.IsHtml
  FROM ISRM_NotificationContent c
  WHERE EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.ContentID = c.ContentID
                AND FIND_IN_SET(n.NotificationID, REPLACE(notificationIDs, ' ', '')))
  ORDER BY c.ContentID //

-- Schedules ------------------------------------------------------------------------------------

-- Adds a schedule created by person userID; isDefault=1 clears the other defaults; returns scheduleID.
DROP PROCEDURE IF EXISTS ISRM_spInsertNotificationSchedule //
CREATE PROCEDURE ISRM_spInsertNotificationSchedule(IN name VARCHAR(100), IN userID INT,
  IN username VARCHAR(50), IN isDefault BOOLEAN, OUT scheduleID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ISRM_NotificationSchedule s WHERE s.Name = name) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10204';
  END IF;
  IF isDefault THEN
    UPDATE ISRM_NotificationSchedule s SET s.IsDefault = 0 WHERE s.IsDefault;
  END IF;
  INSERT INTO ISRM_NotificationSchedule (Name, IsDefault, CreatedByPersonID, LastUpdatedBy, LastUpdatedPersonID, LastUpdatedDate)
  VALUES (name, isDefault, userID, username, userID, NOW());
  SET scheduleID = LAST_INSERT_ID();
END //

-- Updates a schedule (name, creator userID, default flag); isDefault=1 clears the other defaults.
DROP PROCEDURE IF EXISTS ISRM_spUpdateNotificationSchedule //
CREATE PROCEDURE ISRM_spUpdateNotificationSchedule(IN name VARCHAR(100), IN userID INT,
  IN username VARCHAR(50), IN isDefault BOOLEAN, IN scheduleID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_NotificationSchedule s WHERE s.ScheduleID = scheduleID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10210';
  END IF;
  IF EXISTS (SELECT 1 FROM ISRM_NotificationSchedule s WHERE s.Name = name AND s.ScheduleID <> scheduleID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10204';
  END IF;
  IF isDefault THEN
    UPDATE ISRM_NotificationSchedule s SET s.IsDefault = 0 WHERE s.IsDefault AND s.ScheduleID <> scheduleID;
  END IF;
  UPDATE ISRM_NotificationSchedule s
     SET s.Name = name, s.IsDefault = isDefault, s.CreatedByPersonID = userID,
         s.LastUpdatedBy = username, s.LastUpdatedPersonID = userID, s.LastUpdatedDate = NOW()
   WHERE s.ScheduleID = scheduleID;
END //

-- Removes a schedule's notifications with their recipients and processed records.
DROP PROCEDURE IF EXISTS ISRM_spDeleteAllNotifications //
CREATE PROCEDURE ISRM_spDeleteAllNotifications(IN scheduleID INT)
BEGIN
  DELETE p FROM ISRM_ProcessedNotification p JOIN ISRM_Notification n ON n.NotificationID = p.NotificationID
   WHERE n.ScheduleID = scheduleID;
  DELETE r FROM ISRM_NotificationRecipient r JOIN ISRM_Notification n ON n.NotificationID = r.NotificationID
   WHERE n.ScheduleID = scheduleID;
  DELETE n FROM ISRM_Notification n WHERE n.ScheduleID = scheduleID;
END //

-- Deletes a schedule that no task is assigned to, with its notifications.
DROP PROCEDURE IF EXISTS ISRM_spDeleteNotificationSchedule //
CREATE PROCEDURE ISRM_spDeleteNotificationSchedule(IN scheduleID INT, IN personID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_NotificationSchedule s WHERE s.ScheduleID = scheduleID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10210';
  END IF;
  IF EXISTS (SELECT 1 FROM ISRM_Task t WHERE t.ScheduleID = scheduleID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10211';
  END IF;
  CALL ISRM_spDeleteAllNotifications(scheduleID);
  DELETE s FROM ISRM_NotificationSchedule s WHERE s.ScheduleID = scheduleID;
END //

-- Makes the schedule the only default.
DROP PROCEDURE IF EXISTS ISRM_spSetDefaultNotificationSchedule //
CREATE PROCEDURE ISRM_spSetDefaultNotificationSchedule(IN scheduleID INT, IN username VARCHAR(50), IN personID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_NotificationSchedule s WHERE s.ScheduleID = scheduleID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10210';
  END IF;
  UPDATE ISRM_NotificationSchedule s SET s.IsDefault = 0 WHERE s.IsDefault AND s.ScheduleID <> scheduleID;
  UPDATE ISRM_NotificationSchedule s
     SET s.IsDefault = 1, s.LastUpdatedBy = username, s.LastUpdatedPersonID = personID, s.LastUpdatedDate = NOW()
   WHERE s.ScheduleID = scheduleID;
END //

-- The default schedule's id (one INT column), or no row.
DROP PROCEDURE IF EXISTS ISRM_spGetDefaultNotificationSchedule //
CREATE PROCEDURE ISRM_spGetDefaultNotificationSchedule()
  SELECT s.ScheduleID FROM ISRM_NotificationSchedule s WHERE s.IsDefault ORDER BY s.ScheduleID LIMIT 1 //

-- Schedule rows: ID, Name, IsDefault, LastUpdatedBy, LastUpdatedDate, CreatedByID, CreatedByName, TaskCount.
CREATE OR REPLACE VIEW ISRM_ScheduleRow AS
  SELECT s.ScheduleID AS ID, s.Name, s.IsDefault, s.LastUpdatedBy, s.LastUpdatedDate,
         s.CreatedByPersonID AS CreatedByID, COALESCE(p.FullName, '') AS CreatedByName,
         ISRM_fnScheduleTaskCount(s.ScheduleID) AS TaskCount
  FROM ISRM_NotificationSchedule s LEFT JOIN ISRM_Person p ON p.PersonID = s.CreatedByPersonID //

-- All schedules (schedule rows).
DROP PROCEDURE IF EXISTS ISRM_spGetNotificationSchedules //
CREATE PROCEDURE ISRM_spGetNotificationSchedules()
  SELECT * FROM ISRM_ScheduleRow v ORDER BY v.Name //

-- The schedules created by person userID (same columns).
DROP PROCEDURE IF EXISTS ISRM_spGetNotificationSchedulesByUser //
CREATE PROCEDURE ISRM_spGetNotificationSchedulesByUser(IN userID INT)
  SELECT * FROM ISRM_ScheduleRow v WHERE v.CreatedByID = userID ORDER BY v.Name //

-- One schedule (same columns), or no row.
DROP PROCEDURE IF EXISTS ISRM_spGetNotificationSchedule //
CREATE PROCEDURE ISRM_spGetNotificationSchedule(IN scheduleID INT)
  SELECT * FROM ISRM_ScheduleRow v WHERE v.ID = scheduleID //

-- Notifications and recipients -----------------------------------------------------------------

-- Inserts a notification (notificationID null, 0 or unknown) or updates it; returns its id in notificationID.
DROP PROCEDURE IF EXISTS ISRM_spInsertOrUpdateNotification //
CREATE PROCEDURE ISRM_spInsertOrUpdateNotification(IN scheduleID INT, IN subject VARCHAR(255),
  IN contentID INT, IN isRecurring BOOLEAN, IN frequencyTypeID INT, IN frequency INT, IN dayOfWeek INT,
  IN dayOfMonth INT, IN isBeforeDueDate BOOLEAN, IN occurances INT, IN notificationTypeID INT,
  IN username VARCHAR(50), INOUT notificationID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_NotificationContent c WHERE c.ContentID = contentID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10225';
  END IF;
  IF EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.NotificationID = notificationID) THEN
    UPDATE ISRM_Notification n
       SET n.ScheduleID = scheduleID, n.Subject = subject, n.ContentID = contentID,
           n.IsRecurring = isRecurring, n.FrequencyTypeID = frequencyTypeID,
           n.Frequency = frequency, n.DayOfWeek = dayOfWeek,
           n.DayOfMonth = dayOfMonth, n.IsBeforeDueDate = isBeforeDueDate,
           n.Occurances = occurances, n.NotificationTypeID = notificationTypeID,
           n.LastUpdatedBy = username, n.LastUpdatedDate = NOW()
     WHERE n.NotificationID = notificationID;
  ELSE
    INSERT INTO ISRM_Notification (ScheduleID, Subject, ContentID, IsRecurring, FrequencyTypeID, Frequency,
      DayOfWeek, DayOfMonth, IsBeforeDueDate, Occurances, NotificationTypeID, LastUpdatedBy, LastUpdatedDate)
    VALUES (scheduleID, subject, contentID, isRecurring, frequencyTypeID,
      frequency, dayOfWeek, dayOfMonth, isBeforeDueDate,
      occurances, notificationTypeID, username, NOW());
    SET notificationID = LAST_INSERT_ID();
  END IF;
END //

-- Inserts a recipient (recipientID null, 0 or unknown) or updates it; returns its id in recipientID.
DROP PROCEDURE IF EXISTS ISRM_spInsertOrUpdateNotificationRecipient //
CREATE PROCEDURE ISRM_spInsertOrUpdateNotificationRecipient(IN notificationID INT,
  IN recipientAddress VARCHAR(255), IN recipientType INT, IN username VARCHAR(50), INOUT recipientID INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.NotificationID = notificationID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10226';
  END IF;
  IF EXISTS (SELECT 1 FROM ISRM_NotificationRecipient r WHERE r.RecipientID = recipientID) THEN
    UPDATE ISRM_NotificationRecipient r
       SET r.NotificationID = notificationID, r.RecipientAddress = recipientAddress,
           r.RecipientType = recipientType, r.LastUpdatedBy = username,
           r.LastUpdatedDate = NOW()
     WHERE r.RecipientID = recipientID;
  ELSE
    INSERT INTO ISRM_NotificationRecipient (NotificationID, RecipientAddress, RecipientType, LastUpdatedBy, LastUpdatedDate)
    VALUES (notificationID, recipientAddress, recipientType, username, NOW());
    SET recipientID = LAST_INSERT_ID();
  END IF;
END //

-- Records that a notification was processed at processedDate.
DROP PROCEDURE IF EXISTS ISRM_spInsertProcessedNotification //
CREATE PROCEDURE ISRM_spInsertProcessedNotification(IN notificationID INT, IN processedDate DATETIME)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.NotificationID = notificationID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'DB_10220';
  END IF;
  INSERT INTO ISRM_ProcessedNotification (NotificationID, ProcessedDate)
  VALUES (notificationID, processedDate);
END //

-- A schedule's notifications, each with its first recipient (columns 0-16, see the view).
DROP PROCEDURE IF EXISTS ISRM_spGetNotifications //
CREATE PROCEDURE ISRM_spGetNotifications(IN scheduleID INT)
  SELECT v.ID, v.Subject, v.ContentID, v.IsRecurring, v.FrequencyTypeID, v.Frequency, v.DayOfWeek,
         v.DayOfMonth, v.IsBeforeDueDate, v.Occurances, v.RecipientID, v.RecipientAddress, v.RecipientType,
         v.RecipientLastUpdatedBy, v.RecipientLastUpdatedDate, v.LastUpdatedBy, v.LastUpdatedDate
  FROM ISRM_NotificationWithRecipient v WHERE v.ScheduleID = scheduleID ORDER BY v.ID //

-- One notification with its first recipient (same columns), or no row.
DROP PROCEDURE IF EXISTS ISRM_spGetNotification //
CREATE PROCEDURE ISRM_spGetNotification(IN notificationID INT)
  SELECT v.ID, v.Subject, v.ContentID, v.IsRecurring, v.FrequencyTypeID, v.Frequency, v.DayOfWeek,
         v.DayOfMonth, v.IsBeforeDueDate, v.Occurances, v.RecipientID, v.RecipientAddress, v.RecipientType,
         v.RecipientLastUpdatedBy, v.RecipientLastUpdatedDate, v.LastUpdatedBy, v.LastUpdatedDate
  FROM ISRM_NotificationWithRecipient v WHERE v.ID = notificationID //

-- Notifications of schedules assigned to at least one task (same columns) plus LastProcessedDate
-- (latest processed date, or 1900-01-01 when never processed).
DROP PROCEDURE IF EXISTS ISRM_spGetAssignedNotifications //
CREATE PROCEDURE ISRM_spGetAssignedNotifications()
  SELECT v.ID, v.Subject, v.ContentID, v.IsRecurring, v.FrequencyTypeID, v.Frequency, v.DayOfWeek,
         v.DayOfMonth, v.IsBeforeDueDate, v.Occurances, v.RecipientID, v.RecipientAddress, v.RecipientType,
         v.RecipientLastUpdatedBy, v.RecipientLastUpdatedDate, v.LastUpdatedBy, v.LastUpdatedDate,
         COALESCE((SELECT MAX(p.ProcessedDate) FROM ISRM_ProcessedNotification p WHERE p.NotificationID = v.ID),
                  CAST('1900-01-01 00:00:00' AS DATETIME)) AS LastProcessedDate
  FROM ISRM_NotificationWithRecipient v
  WHERE EXISTS (SELECT 1 FROM ISRM_Task t WHERE t.ScheduleID = v.ScheduleID)
  ORDER BY v.ID //

-- Distinct (PersonID, NotificationID): persons with a task whose schedule holds a listed notification.
DROP PROCEDURE IF EXISTS ISRM_spGetUniqueNotificationUsers //
CREATE PROCEDURE ISRM_spGetUniqueNotificationUsers(IN notificationIDs TEXT)
  SELECT DISTINCT p.PersonID, n.NotificationID
  FROM ISRM_Notification n
  JOIN ISRM_Task t ON t.ScheduleID = n.ScheduleID
  JOIN ISRM_Person p ON p.PersonID = t.AssignedToPersonID
  WHERE FIND_IN_SET(n.NotificationID, REPLACE(notificationIDs, ' ', ''))
  ORDER BY p.PersonID, n.NotificationID //

-- Persons and tasks ----------------------------------------------------------------------------

-- One person: ID, Name, EmailAddress.
DROP PROCEDURE IF EXISTS ISRM_spGetUser //
CREATE PROCEDURE ISRM_spGetUser(IN userID INT)
  SELECT p.PersonID AS ID, p.FullName AS Name, p.EmailAddress FROM ISRM_Person p WHERE p.PersonID = userID //

-- The person's tasks whose schedule holds a listed notification: ID, Title, Status, DueDate, Owner.
DROP PROCEDURE IF EXISTS ISRM_spGetTasksByNotification //
CREATE PROCEDURE ISRM_spGetTasksByNotification(IN userID INT, IN notificationIDs TEXT)
  SELECT t.TaskID AS ID, t.Title, t.Status, t.DueDate, p.FullName AS Owner
  FROM ISRM_Task t JOIN ISRM_Person p ON p.PersonID = t.AssignedToPersonID
  WHERE t.AssignedToPersonID = userID
    AND EXISTS (SELECT 1 FROM ISRM_Notification n WHERE n.ScheduleID = t.ScheduleID
                AND FIND_IN_SET(n.NotificationID, REPLACE(notificationIDs, ' ', '')))
  ORDER BY t.DueDate, t.TaskID //

DELIMITER ;

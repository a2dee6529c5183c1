using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// How often notifications recur; stored in the database as the value plus one.
    /// </summary>
    public enum FrequencyType
    {
        Daily,
        Weekly,
        Monthly
    }

    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// One notification of a schedule: when its template is sent and to whom.
    /// </summary>
    public class Notification
    {
        public int ID { get; set; }

        [StringLengthValidator(1, 255, Ruleset = "NotificationBasicRules")]
        public string Subject { get; set; }

        public NotificationContent NotificationContent { get; set; }

        public bool IsRecurring { get; set; }

        public FrequencyType FrequencyType { get; set; }

        /// <summary>
        /// Days, weeks or months between two sends, by FrequencyType.
        /// </summary>
        public int Frequency { get; set; }

        public DaysOfWeek DayOfWeek { get; set; }

        public int DayOfMonth { get; set; }

        public bool IsBeforeDueDate { get; set; }

        public int Occurances { get; set; }

        public Collection<NotificationRecipient> Recipients { get; set; }

        [StringLengthValidator(1, 50, Ruleset = "NotificationBasicRules")]
        public string LastUpdatedBy { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        public DateTime LastProcessedDate { get; set; }

        /// <summary>
        /// Set by the notifications service when the notification is due at this build.
        /// </summary>
        public bool IsDueForProcessing { get; set; }
    }

    public class NotificationRecipient
    {
        public int ID { get; set; }

        /// <summary>
        /// An e-mail address, or "$TaskOwner$" for the user whose tasks are sent.
        /// </summary>
        public string Address { get; set; }

        public int Type { get; set; }

        public string LastUpdatedBy { get; set; }

        public DateTime LastUpdatedDate { get; set; }
    }
}

using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// A named set of notifications that tasks are assigned to.
    /// </summary>
    public class NotificationSchedule
    {
        public int ID { get; set; }

        [StringLengthValidator(1, 100, Ruleset = "NotificationScheduleBasicRules")]
        public string Name { get; set; }

        public bool IsDefault { get; set; }

        [StringLengthValidator(1, 50, Ruleset = "NotificationScheduleBasicRules")]
        public string LastUpdatedBy { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        public User CreatedBy { get; set; }

        /// <summary>
        /// Number of tasks assigned to the schedule.
        /// </summary>
        public int TaskCount { get; set; }

        public Collection<Notification> Notifications { get; set; }
    }
}

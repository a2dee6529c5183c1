using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// A notification template: the body that notifications send.
    /// </summary>
    public class NotificationContent
    {
        public int ID { get; set; }

        [StringLengthValidator(1, 100, Ruleset = "NotificationContentBasicRules")]
        public string Name { get; set; }

        public string Body { get; set; }

        public bool IsHtml { get; set; }

        [StringLengthValidator(1, 50, Ruleset = "NotificationContentBasicRules")]
        public string LastUpdatedBy { get; set; }

        public DateTime LastUpdatedDate { get; set; }

        /// <summary>
        /// Number of notifications that use the template.
        /// </summary>
        public int NotificationsCount { get; set; }

        /// <summary>
        /// Person id of the user making the change.
        /// </summary>
        public int PersonID { get; set; }
    }
}

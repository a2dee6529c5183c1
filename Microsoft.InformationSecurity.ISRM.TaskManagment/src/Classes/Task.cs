using System;

namespace Microsoft.InformationSecurity.ISRM.TaskManagment.Classes
{
    /// <summary>
    /// A person; the notifications service reads the e-mail address of a task's owner.
    /// </summary>
    public class User
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// A task as notifications show it; serialized for the service's XSL files.
    /// </summary>
    public class Task
    {
        public int ID { get; set; }

        public string Title { get; set; }

        public string Status { get; set; }

        public DateTime DueDate { get; set; }

        /// <summary>
        /// Name of the person the task is assigned to.
        /// </summary>
        public string Owner { get; set; }
    }
}

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService {
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    /// <summary>
    /// A task group. Serializable, because the Manage task groups page keeps its list in ViewState.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Group {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string LastUpdatedBy { get; set; }
        [DataMember] public DateTime LastUpdatedDate { get; set; }
        [DataMember] public int TaskCount { get; set; }
        [DataMember] public bool Active { get; set; }
        [DataMember] public int PersonID { get; set; }
    }
    
    /// <summary>
    /// A task as the Tasks widget lists it.
    /// </summary>
    [DataContract]
    public class TaskInformation {
        [DataMember] public int TaskID { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string TaskStatus { get; set; }
        [DataMember] public DateTime DueDate { get; set; }
        [DataMember] public string AssignedTo { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(ConfigurationName="TasksService.ITasksService")]
    public interface ITasksService {
        
        [OperationContract]
        Group[] GetActiveGroups();
        
        [OperationContract]
        int AddGroup(Group group);
        
        [OperationContract]
        void UpdateGroup(Group group);
        
        [OperationContract]
        void DeleteGroup(Group group);
        
        /// <summary>
        /// One page of the tasks that match the filter; startRowIndex is 1-based.
        /// </summary>
        [OperationContract]
        TaskInformation[] SearchTasks(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly, int maximumRows, int startRowIndex);
        
        [OperationContract]
        int SearchTasksCount(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class TasksServiceClient : ClientBase<ITasksService>, ITasksService {
        
        public TasksServiceClient() {
        }
                
        public Group[] GetActiveGroups() {
            return base.Channel.GetActiveGroups();
        }
        
        public int AddGroup(Group group) {
            return base.Channel.AddGroup(group);
        }
        
        public void UpdateGroup(Group group) {
            base.Channel.UpdateGroup(group);
        }
        
        public void DeleteGroup(Group group) {
            base.Channel.DeleteGroup(group);
        }
        
        public TaskInformation[] SearchTasks(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly, int maximumRows, int startRowIndex) {
            return base.Channel.SearchTasks(field, soperator, values, sortField, sortDescending, isTaskUser, personID, isActiveTasksOnly, maximumRows, startRowIndex);
        }
        
        public int SearchTasksCount(string field, string soperator, string[] values, string sortField, bool sortDescending, bool isTaskUser, int personID, bool isActiveTasksOnly) {
            return base.Channel.SearchTasksCount(field, soperator, values, sortField, sortDescending, isTaskUser, personID, isActiveTasksOnly);
        }
    }
}

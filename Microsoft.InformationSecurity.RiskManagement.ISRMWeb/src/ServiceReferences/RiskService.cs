namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.RiskService {
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    /// <summary>
    /// A risk as the risk service lists it.
    /// </summary>
    [DataContract]
    public class RiskInformation {
        [DataMember] public int RiskID { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string RiskStatus { get; set; }
        [DataMember] public DateTime RiskCreatedDate { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(ConfigurationName="RiskService.IManageRisk")]
    public interface IManageRisk {
        
        /// <summary>
        /// One page of the risks whose field matches the operator and values; startRowIndex is
        /// 1-based.
        /// </summary>
        [OperationContract]
        RiskInformation[] BasicSearchRisk(string fieldName, string fieldoperator, string sortField, int sortAscDesc, int maximumRows, int startRowIndex, string value1, string value2, int personID, int isRoleFilter);
        
        [OperationContract]
        int BasicSearchRiskCount(string fieldName, string fieldoperator, string value1, string value2, int personID, int isRoleFilter);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ManageRiskClient : ClientBase<IManageRisk>, IManageRisk {
        
        public ManageRiskClient() {
        }
                
        public RiskInformation[] BasicSearchRisk(string fieldName, string fieldoperator, string sortField, int sortAscDesc, int maximumRows, int startRowIndex, string value1, string value2, int personID, int isRoleFilter) {
            return base.Channel.BasicSearchRisk(fieldName, fieldoperator, sortField, sortAscDesc, maximumRows, startRowIndex, value1, value2, personID, isRoleFilter);
        }
        
        public int BasicSearchRiskCount(string fieldName, string fieldoperator, string value1, string value2, int personID, int isRoleFilter) {
            return base.Channel.BasicSearchRiskCount(fieldName, fieldoperator, value1, value2, personID, isRoleFilter);
        }
    }
}

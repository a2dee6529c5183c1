namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AuthZService.IAuthZService")]
    public interface IAuthZService {
        
        [System.ServiceModel.OperationContractAttribute()]
        Microsoft.InformationSecurity.CISF.Security.AuthZServices.User[] GetUsersInRole(string role);
        
        [System.ServiceModel.OperationContractAttribute()]
        Microsoft.InformationSecurity.CISF.Security.AuthZServices.User GetUserInformation(string alias);
    }
}

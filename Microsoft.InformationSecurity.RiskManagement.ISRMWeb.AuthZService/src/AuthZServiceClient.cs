namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class AuthZServiceClient : System.ServiceModel.ClientBase<Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService.IAuthZService>, Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService.IAuthZService {
        
        public AuthZServiceClient() {
        }
        
        public AuthZServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AuthZServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthZServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AuthZServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Microsoft.InformationSecurity.CISF.Security.AuthZServices.User[] GetUsersInRole(string role) {
            return base.Channel.GetUsersInRole(role);
        }
        
        public Microsoft.InformationSecurity.CISF.Security.AuthZServices.User GetUserInformation(string alias) {
            return base.Channel.GetUserInformation(alias);
        }
    }
}

<%@ Application Language="C#" Inherits="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Global" %>

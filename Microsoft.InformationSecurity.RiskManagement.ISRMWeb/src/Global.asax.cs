using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Web;
using Microsoft.InformationSecurity.CISF.Security.AuthZServices;
using Microsoft.InformationSecurity.CISF.Security.Principal;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.AuthZService;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb
{
    /// <summary>
    /// Signs each request in: the Windows name becomes a CISFIdentity with the person id and full
    /// name that AuthZ gives, and role checks are answered from AuthZ.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            if (Context.User == null || !Context.User.Identity.IsAuthenticated)
                return;

            IdentityName identityName = new IdentityName(Context.User.Identity.Name);
            AuthZServiceClient client = new AuthZServiceClient();
            User user = client.GetUserInformation(identityName.sAMAccountName);
            client.Close();

            // A Windows user whom AuthZ doesn't know stays signed in with person id 0 and no roles.
            if (user != null)
            {
                identityName.PersonId = user.PersonId;
                identityName.FullName = user.FullName;
            }

            Context.User = new AuthZPrincipal(new CISFIdentity(identityName), identityName.sAMAccountName);
            Thread.CurrentPrincipal = Context.User;
        }
    }

    /// <summary>
    /// A principal whose roles are the AuthZ roles that list the user; each role is asked once
    /// a request.
    /// </summary>
    public class AuthZPrincipal : IPrincipal
    {
        readonly IIdentity identity;
        readonly string alias;
        readonly Dictionary<string, bool> roles = new Dictionary<string, bool>();

        public AuthZPrincipal(IIdentity identity, string alias)
        {
            this.identity = identity;
            this.alias = alias;
        }

        public IIdentity Identity
        {
            get { return identity; }
        }

        public bool IsInRole(string role)
        {
            bool isInRole;
            if (!roles.TryGetValue(role, out isInRole))
            {
                AuthZServiceClient client = new AuthZServiceClient();
                foreach (User user in client.GetUsersInRole(role))
                    isInRole |= string.Equals(user.Alias, alias, StringComparison.OrdinalIgnoreCase);
                client.Close();
                roles[role] = isInRole;
            }
            return isInRole;
        }
    }
}

using System;
using System.Security.Principal;

namespace Microsoft.InformationSecurity.CISF.Security.Principal
{
    /// <summary>
    /// Identity of a signed-in user: the Windows name with the person id and full name that AuthZ
    /// knows the user by.
    /// </summary>
    [Serializable]
    public class CISFIdentity : IIdentity
    {
        IdentityName identityName;

        public CISFIdentity(IdentityName identityName)
        {
            this.identityName = identityName;
        }

        public string AuthenticationType
        {
            get { return "Windows"; }
        }

        public bool IsAuthenticated
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the Windows name as it was given, "DOMAIN\user_name" or "user_name".
        /// </summary>
        public string Name
        {
            get { return this.identityName.Name; }
        }

        public int PersonId
        {
            get { return this.identityName.PersonId; }
        }

        public string FullName
        {
            get { return this.identityName.FullName; }
        }
    }
}

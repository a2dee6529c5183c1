using System;

namespace Microsoft.InformationSecurity.CISF.Security.Principal
{
    /// <summary>
    /// Represents the Identity Manager's name format.  Constructor accepts two formats - 
    /// SAMAccount Name and NTLM Name.
    /// </summary>
    public class IdentityName
    {
        /// <summary>
        /// Stays 0 until PersonId is set.
        /// </summary>
        int personId;
        string ADsAMAccountName = "";
        string name="";
        /// <summary>
        /// These fields start as empty strings rather than null, so the getters return "" for
        /// anything not supplied.
        /// </summary>
        string domain="";
        string fullName="";
        string displayName = "";
        string personnelNumber = "";                
                
        /// <summary>
        /// Creates instance of the identity name from the windows NTLM name (<B>"DOMAIN\user_name" or "user_name"</B>).
        /// </summary>
        public IdentityName(string name)
        {
            this.name = name;
            char[] separator = {'\\'};
            // A null name fails here with NullReferenceException, so callers must pass a string;
            // the unsplit input is kept in Name either way.
            string [] nameArray = this.name.Split(separator);
            // Split always yields at least one element, so a name with no backslash, including an
            // empty string, lands here and Domain stays empty.
            if (nameArray.Length == 1)
                this.ADsAMAccountName = nameArray[0];
            else if (nameArray.Length > 1)
            {
                // For "CORP\jdoe" this gives domain "CORP" and account "jdoe". With more than one
                // backslash, only the first two segments are used and the rest are dropped.
                this.domain = nameArray[0];
                this.ADsAMAccountName = nameArray[1];
            }
            else
                throw new ArgumentException("Invalid Identity Name.");
        }

        /// <summary>
        /// Gets or sets display name of the identity.
        /// </summary>
        public string DisplayName
        {
            get 
            {
                return this.displayName; 
            }
            set
            {
                this.displayName = value;
            }
        }
        
        /// <summary>
        /// Gets domain name of the identity.  This is read-only.
        /// </summary>
        public string Domain
        {
            get
            {
                return this.domain;
            }
        }

        /// <summary>
        /// Gets or sets the full name of the identity.
        /// </summary>
        public string FullName
        {
            get 
            {
                return this.fullName; 
            }
            set
            {
                this.fullName = value;
            }
        }
        
        /// <summary>
        /// Gets the name of the identity as it was given.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets or sets the person Id.
        /// </summary>
        public int PersonId
        {
            get 
            {
                return this.personId; 
            }
            set
            {
                this.personId = value;
            }
        }

        /// <summary>
        /// Get sAMAccountName name of the identity. This is read-only.
        /// </summary>
        public string sAMAccountName
        {
            get
            {
                return this.ADsAMAccountName;
            }
        }

        /// <summary>
        /// Gets or sets personnel number of the user.
        /// </summary>
        public string PersonnelNumber
        {
            get
            {
                return this.personnelNumber;
            }
            set
            {
                this.personnelNumber = value;
            }
        }
    }
}

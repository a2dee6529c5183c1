using System.Runtime.Serialization;

namespace Microsoft.InformationSecurity.CISF.Security.AuthZServices
{
    /// <summary>
    /// A user as the AuthZ service knows it.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.InformationSecurity.CISF.Security.AuthZServices")]
    public class User
    {
        /// <summary>
        /// The sAMAccountName of the user's Windows name.
        /// </summary>
        [DataMember]
        public string Alias { get; set; }

        [DataMember]
        public int PersonId { get; set; }

        [DataMember]
        public string FullName { get; set; }
    }
}

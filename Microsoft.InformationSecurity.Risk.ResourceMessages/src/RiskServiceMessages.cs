namespace Microsoft.InformationSecurity.Risk.ResourceMessages
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Resources;
    using System.ComponentModel;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
    public class RiskServiceMessages
    {

        private static ResourceManager resourceMan;

        internal RiskServiceMessages()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("Microsoft.InformationSecurity.Risk.ResourceMessages.RiskServiceMessages", typeof(RiskServiceMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}

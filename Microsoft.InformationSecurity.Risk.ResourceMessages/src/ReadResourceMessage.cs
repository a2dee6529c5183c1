namespace Microsoft.InformationSecurity.Risk.ResourceMessages
{
    using System.Text;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Resources;
    using System.Globalization;
    using System.ComponentModel;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
    public class RiskDataBaseMessages
    {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal RiskDataBaseMessages()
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
                    ResourceManager temp = new ResourceManager("Microsoft.InformationSecurity.Risk.ResourceMessages.RiskDataBaseMessages", typeof(RiskDataBaseMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread"s CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string DB_10201
        {
            get
            {
                return ResourceManager.GetString("DB_10201", resourceCulture);
            }
        }

        public static string DB_10202
        {
            get
            {
                return ResourceManager.GetString("DB_10202", resourceCulture);
            }
        }

        public static string DB_10203
        {
            get
            {
                return ResourceManager.GetString("DB_10203", resourceCulture);
            }
        }

        public static string DB_10204
        {
            get
            {
                return ResourceManager.GetString("DB_10204", resourceCulture);
            }
        }

        public static string DB_10210
        {
            get
            {
                return ResourceManager.GetString("DB_10210", resourceCulture);
            }
        }

        public static string DB_10211
        {
            get
            {
                return ResourceManager.GetString("DB_10211", resourceCulture);
            }
        }

        public static string DB_10220
        {
            get
            {
                return ResourceManager.GetString("DB_10220", resourceCulture);
            }
        }

        public static string DB_10225
        {
            get
            {
                return ResourceManager.GetString("DB_10225", resourceCulture);
            }
        }

        public static string DB_10226
        {
            get
            {
                return ResourceManager.GetString("DB_10226", resourceCulture);
            }
        }

        public static string DB_10299
        {
            get
            {
                return ResourceManager.GetString("DB_10299", resourceCulture);
            }
        }

        public static string DB_10400
        {
            get
            {
                return ResourceManager.GetString("DB_10400", resourceCulture);
            }
        }

        public static string DB_10500
        {
            get
            {
                return ResourceManager.GetString("DB_10500", resourceCulture);
            }
        }
    }



    public static class ReadResourceMessage
    {
        public static string GetDatabaseMessage(string messageID)
        {
            return RiskDataBaseMessages.ResourceManager.GetString(messageID);
        }

        public static string GetServiceMessage(string messageID)
        {
            return RiskServiceMessages.ResourceManager.GetString(messageID);
        }
    }
}

using System.Configuration;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.InformationSecurity.CISF.Security.Principal;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Common
{
    /// <summary>
    /// Helpers that the pages and widgets share.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Encoding for GetResourceString: the text goes into a JavaScript string literal.
        /// </summary>
        public const int JavaScriptEncoding = 4;

        public static string GetConfigurationValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Gets a string of the web's resources, such as
        /// "Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages".
        /// </summary>
        public static string GetResourceString(string resourceName, string key)
        {
            return new ResourceManager(resourceName, typeof(Utility).Assembly).GetString(key);
        }

        /// <summary>
        /// Gets a resource string encoded as the encoding asks (JavaScriptEncoding); other values
        /// leave it as it is.
        /// </summary>
        public static string GetResourceString(string resourceName, string key, int encoding)
        {
            string text = GetResourceString(resourceName, key);
            return encoding == JavaScriptEncoding ? HttpUtility.JavaScriptStringEncode(text) : text;
        }

        /// <summary>
        /// Full name of the signed-in user, as AuthZ gives it.
        /// </summary>
        public static string GetUserFullName()
        {
            return ((CISFIdentity)HttpContext.Current.User.Identity).FullName;
        }

        /// <summary>
        /// Shows a message in the master page's message area.
        /// </summary>
        public static void ShowMessage(MasterPage master, string message, string title, bool isError)
        {
            Label label = (Label)master.FindControl("lblMessage");
            label.Text = HttpUtility.HtmlEncode(title + ": " + message);
            label.CssClass = isError ? "error" : "message";
        }
    }
}

/*
 * Attaches a client-side behavior to any server control and passes it a date-time format string,
 * which is kept in view state. The framework calls the two overrides to emit the behavior's
 * descriptor and the script reference that loads it.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Collections;

namespace Microsoft.InformationSecurity.CISF.Web.AjaxExtenders
{
    [TargetControlType(typeof(Control))]
    public class UTCToLocalExtenderControl : ExtenderControl
    {
        public UTCToLocalExtenderControl()
        {
        }

        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors(Control targetControl)
        {
            // The descriptor binds the behavior to the target's rendered ClientID.
            ScriptBehaviorDescriptor descriptor = new ScriptBehaviorDescriptor("Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior", targetControl.ClientID);
            descriptor.AddProperty("DateTimeFormatString", this.DateTimeFormatString);

            yield return descriptor;
        }

        protected override IEnumerable<ScriptReference> GetScriptReferences()
        {
            // The script is resolved as a resource from the assembly containing this control's
            // runtime type.
            yield return new ScriptReference("Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.js", this.GetType().Assembly.FullName);
        }

        public string DateTimeFormatString
        {
            // Falls back to "g" when nothing was set or null was stored.
            get { return (string)ViewState["DateTimeFormatString"] ?? "g"; }
            set { ViewState["DateTimeFormatString"] = value; }
        }
    }
}

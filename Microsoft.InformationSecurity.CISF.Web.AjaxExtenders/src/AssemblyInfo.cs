using System.Web.UI;

// The client behaviour that UTCToLocalExtenderControl registers, served by ScriptManager.
[assembly: WebResource("Microsoft.InformationSecurity.CISF.Web.AjaxExtenders.UTCToLocalExtenderBehavior.js", "text/javascript")]

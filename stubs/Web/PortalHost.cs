// Stand-in for the portal that hosts Back end's dashboard widgets: a page (the handler portal.axd in
// web.config) that loads the one widget named by ?weblet=~/Widgets/Name.ascx, hands it the page as
// its container, and keeps the widget's settings in the page's view state.
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.InformationSecurity.CISF.Portal.Business.PortalFramework;

namespace Stubs.Web
{
    public class PortalHost : Page, IWebletContainer, IWebletActions
    {
        Control weblet;

        protected override void OnInit(System.EventArgs e)
        {
            HtmlForm form = new HtmlForm { ID = "portal" };
            Controls.Add(form);
            weblet = LoadControl(Request.QueryString["weblet"]);
            weblet.ID = "weblet";
            form.Controls.Add(weblet);
            ((IWeblet)weblet).OnControlInitilize(this);
            base.OnInit(e);
        }

        public string Restore()
        {
            return (string)ViewState["settings"] ?? string.Empty;
        }

        public void Save(string settings)
        {
            ViewState["settings"] = settings;
        }

        public void DisplaySettings(bool bDisplay)
        {
            ((IWebletActions)weblet).DisplaySettings(bDisplay);
        }

        public void Minimize()
        {
        }

        public void Maximize()
        {
        }

        public void Close()
        {
        }

        public void MaximizeToFullScreen()
        {
        }

        public void UpdateSettings()
        {
        }
    }
}

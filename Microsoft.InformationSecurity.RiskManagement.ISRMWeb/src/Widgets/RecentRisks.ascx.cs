/*
 * Shows recently created risks in a paged, sortable portal widget backed by the risksSource
 * ObjectDataSource. Page_Load checks roles and stores a role-filter flag in view state. The
 * sorting and paging handlers only record state and rebind. risksSource_Selecting turns that state
 * into input parameters whose names match RecentRiskDataSource.GetSearchResult and
 * GetSearchResultCount. Saved settings are restored as XML from the weblet container on first use.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Xml.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Text;
using System.IO;

using Microsoft.InformationSecurity.CISF.Portal.Business.PortalFramework;
using Microsoft.InformationSecurity.CISF.Security.Principal;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.RiskService;
using System.Web.Configuration; 

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets
{
    public class RecentRisks : System.Web.UI.UserControl, IWeblet, IWebletActions
    {
        /// <summary>
        /// The portal sets this through IWeblet.OnControlInitilize. State and SaveState go through
        /// it, so neither can run before that call.
        /// </summary>
        private IWebletContainer _WebletContainer;
        /// <summary>
        /// Cached settings XML. It stays null until State restores non-empty text from the
        /// container.
        /// </summary>
        private XElement m_xmlStorage;

        protected Panel SettingsPanel;
        protected Panel Panel1;
        protected GridView gridMyRisks;
        protected ObjectDataSource risksSource;
        protected Label lblResults;

        //*********************************************************
        //
        // Page_Load Method
        // 
        // This method checks the user's roles and sets the role filter 
        //
        //*********************************************************

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The label is cleared on every request because a Label keeps its text in view state,
            // so an earlier message would otherwise survive a postback.
            lblResults.Text = string.Format("");

            //Require minimum user role of Risk User(Normal User)
            if (!Context.User.IsInRole(System.Configuration.ConfigurationManager.AppSettings["RiskEntryUser"].ToString())
                && !Context.User.IsInRole(System.Configuration.ConfigurationManager.AppSettings["TrustedTaskUser"].ToString()))
            {
                // Users in neither the RiskEntryUser nor the TrustedTaskUser role get this message
                // and a hidden grid instead of an error page.
                lblResults.Text = string.Format("You are not authorized to view the data.");
                gridMyRisks.Visible = false;
            }
            else
            {
                // The flag is 1 only for a TrustedTaskUser who is also a RiskEntryUser or a
                // RiskManager. A user in only RiskEntryUser, or only TrustedTaskUser, gets 0.
                // risksSource_Selecting sends the value as isRoleFilter.
                if ((Context.User.IsInRole(System.Configuration.ConfigurationManager.AppSettings["RiskEntryUser"].ToString())
                    || Context.User.IsInRole(System.Configuration.ConfigurationManager.AppSettings["RiskManager"].ToString()))
                    && Context.User.IsInRole(System.Configuration.ConfigurationManager.AppSettings["TrustedTaskUser"].ToString()))
                    ViewState["isFilter"] = 1;
                else
                    ViewState["isFilter"] = 0;
            }
        }
        protected void LoadMyRisks(Object sender, EventArgs e)
        {
        }
        void IWeblet.OnControlInitilize(IWebletContainer webContainer)
        {
            _WebletContainer = webContainer;
        }

        #region Current State

        /// <summary>
        /// Restores settings from the container on read. An empty saved string leaves the result
        /// null, so the next read calls Restore again; once text has been parsed, later reads
        /// return the cached element.
        /// </summary>
        private XElement State
        {
            get
            {
                if (m_xmlStorage == null)
                {
                    string xmlStorage = _WebletContainer.Restore();
                    if (!xmlStorage.Equals(string.Empty))
                        m_xmlStorage = XElement.Parse(xmlStorage);
                }

                return m_xmlStorage;
            }
        }

        #endregion

        void IWebletActions.DisplaySettings(bool bDisplay)
        {
            // This only toggles the settings panel; the grid is not rebound here.
            SettingsPanel.Visible = bDisplay;
        }

        void IWebletActions.Minimize()
        {
        }

        void IWebletActions.Maximize()
        {
        }

        void IWebletActions.Close()
        {
        }

        void IWebletActions.MaximizeToFullScreen()
        {
        }

        void IWebletActions.UpdateSettings()
        {
        }

        /// <summary>
        /// Hides the settings through the container rather than by setting the panel's visibility
        /// directly.
        /// </summary>
        protected void SaveSettings_Click(object sender, EventArgs e)
        {
            (_WebletContainer as IWebletActions).DisplaySettings(false);
        }

        /// <summary>
        /// Serializes the current settings element to a string and hands it to the container. When
        /// no settings were restored, nothing is saved.
        /// </summary>
        private void SaveState()
        {
            if (State == null)
                return;

            StringBuilder sb = new StringBuilder();
            XmlTextWriter xtWriter = new XmlTextWriter(new StringWriter(sb));
            State.WriteTo(xtWriter);
            _WebletContainer.Save(sb.ToString());
        }

        //*********************************************************
        //
        // Call this to rebind the data
        //
        //*********************************************************
        private void BindGrid()
        {
            // After binding, the row count is read from HttpContext.Current.Items under the key
            // that RecentRiskDataSource.GetSearchResultCount writes. A count of 0 shows the empty
            // message.
            gridMyRisks.DataBind();
            if (HttpContext.Current.Items["risksRowCount"].ToString() == "0")
            {
                lblResults.Text = string.Format("No Active Risks.");
            }
        }

        //*********************************************************
        //
        // gridMyRisks_Sorting Method
        // 
        // This event is fired when the sort action is performed
        // on the grid control
        //
        //*********************************************************
        protected void gridMyRisks_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Alternates the direction on every sort click. It starts at false on the first click,
            // and the service receives it as sortAscDesc 0 or 1.
            if (this.ViewState["GridSortDirection"] != null)
                if (!((bool)this.ViewState["GridSortDirection"]))
                    this.ViewState["GridSortDirection"] = true;
                else
                    this.ViewState["GridSortDirection"] = false; 
            else
                this.ViewState["GridSortDirection"] = false; 
            // The clicked column is kept in view state so that risksSource_Selecting can send it
            // as sortField.
            this.ViewState["SortExpression"] = e.SortExpression;
            // Cancelling stops the grid from sorting the rows itself. The order comes from the
            // service through the parameters added on rebind.
            e.Cancel = true;
            BindGrid();
        }

        //*********************************************************
        //
        // gridMyRisks_PageIndexChanging Method
        // 
        // This event is fired when the page is changed to another page
        // on the grid control
        //
        //*********************************************************
        protected void gridMyRisks_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // PageIndex must be set before BindGrid, because risksSource_Selecting computes the
            // start row from it.
            gridMyRisks.PageIndex = e.NewPageIndex;
            BindGrid();
        }

        protected void risksSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            #region Declarations
            int filterDays; 
            string filterDateEnd; 
            string filterDateStart;
            #endregion

            #region Validation
            //Validate the config file entry for RecentRisksFilterDays
            try
            {
                // A missing or non-numeric RecentRisksFilterDays setting throws here and falls
                // back to 15 days.
                filterDays = int.Parse(ConfigurationManager.AppSettings["RecentRisksFilterDays"].ToString());
            }
            catch
            {
                filterDays = 15;
            }
            #endregion

            // Both bounds are UTC midnights formatted with the current culture. With 15 days and
            // today's date D, the range runs from D minus 15 days to D.
            filterDateEnd = DateTime.UtcNow.Date.ToString();
            filterDateStart = DateTime.UtcNow.Date.AddDays(-filterDays).ToString();

            // The SearchFilterResult only holds the field, operator and values until they are
            // copied into the input parameters below.
            Microsoft.InformationSecurity.RiskManagement.ISRMWeb.UserControls.SearchFilterResult result = new Microsoft.InformationSecurity.RiskManagement.ISRMWeb.UserControls.SearchFilterResult();
            result.FieldName = "Risk Created Date";
            result.Operator = "Between"; 
            result.Values = new string[] { filterDateStart, filterDateEnd };
            // The parameters are added on the row call, and on a count call that has none yet
            // (Mono's ObjectDataSource hands the count call a dictionary of its own).
            if (!e.ExecutingSelectCount || e.InputParameters.Count == 0)
            {
                e.Arguments.MaximumRows = gridMyRisks.PageSize;
                // The start row is one-based: page index 2 with page size 10 gives 21.
                e.Arguments.StartRowIndex = (gridMyRisks.PageIndex * gridMyRisks.PageSize) + 1;
                e.InputParameters.Add("fieldName", result.FieldName);
                e.InputParameters.Add("fieldoperator", result.Operator);
                // Values holds the start date and then the end date, so value1 is the older bound
                // and value2 is today.
                e.InputParameters.Add("value1", result.Values[0]);
                if (result.Values.Length > 1)
                    e.InputParameters.Add("value2", result.Values[1]);
                else
                    e.InputParameters.Add("value2", null);
                // Before any column is clicked, rows sort by RiskCreatedDate and sortAscDesc is
                // 0.
                if (this.ViewState["SortExpression"] == null)
                    e.InputParameters.Add("sortField", "RiskCreatedDate");  
                else
                    e.InputParameters.Add("sortField", this.ViewState["SortExpression"]);
                // Convert.ToInt32 maps a missing direction and false to 0, and true to 1. The
                // first sort click therefore sends 0, the second 1, and the third 0 again.
                e.InputParameters.Add("sortAscDesc", Convert.ToInt32(this.ViewState["GridSortDirection"])); 
                // The identity must be a CISFIdentity, or the cast throws.
                e.InputParameters.Add("personID", ((CISFIdentity)Page.User.Identity).PersonId);
                // Carries the flag that Page_Load stored for authorized users.
                e.InputParameters.Add("isRoleFilter", this.ViewState["isFilter"]);
            }
            
        }
    }
}

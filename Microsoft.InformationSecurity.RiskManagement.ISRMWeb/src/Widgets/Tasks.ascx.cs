/*
 * Shows tasks whose AssignedTo equals the signed-in user's person id, in a paged, sortable portal
 * widget. Page_Load hides the grid from users without the TaskUser role. The sorting and paging
 * handlers record state and rebind, and tasksSource_Selecting turns the person id, sort column,
 * direction and trusted-user role into ObjectDataSource parameters. Settings live in an XML
 * element restored from the weblet container on first use, with IsActive kept as an isactive child
 * that SaveState writes back. Closing the settings panel rebinds the grid.
 */
using System;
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
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.NotificationsService;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Common;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets
{
    public class Tasks : System.Web.UI.UserControl, IWeblet, IWebletActions
    {
        /// <summary>
        /// Set through IWeblet.OnControlInitilize. State, SaveState and SaveSettings_Click depend
        /// on it being assigned first.
        /// </summary>
        private IWebletContainer _WebletContainer;
        private XElement m_xmlStorage;

        protected Panel SettingsPanel;
        protected Panel Panel1;
        protected GridView gridMyTasks;
        protected ObjectDataSource tasksSource;
        protected Label lblResults;

        //*********************************************************
        //
        // Page_Load Method
        // 
        // This method checks that the user may view the tasks 
        //
        //*********************************************************

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Reset on each request, because the label's text would otherwise persist through view
            // state.
            lblResults.Text = string.Format("");

            // Only the TaskUser role is checked here. Users without it see a message and no grid
            // rather than an error.
            if (!Context.User.IsInRole(Common.Utility.GetConfigurationValue("TaskUser").ToString()))
            {
                lblResults.Text = string.Format("Insufficient permissions to view tasks.");
                gridMyTasks.Visible = false; 
            }
        }

        void IWeblet.OnControlInitilize(IWebletContainer webContainer)
        {
            _WebletContainer = webContainer;  
        }

        #region Current State

        /// <summary>
        /// Restores settings from the container on read. An empty saved string keeps the result
        /// null, and once text has been parsed the cached element is returned.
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
            SettingsPanel.Visible = bDisplay;
            // Hiding the settings panel rebinds the grid, so it is redrawn with the current sort
            // and page state.
            if (!bDisplay)
            {
                BindGrid();
            }           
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
        /// Stored as an isactive child of the settings element. The getter calls bool.Parse, which
        /// accepts True or False in any case and throws FormatException on any other text.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // A missing "isactive" element, or no saved settings at all, reads as false.
                return State != null && State.Element("isactive") != null && bool.Parse(State.Element("isactive").Value);
            }
            set
            {
                // With no saved settings, a new settings root is created. State then returns it
                // without asking the container again, because the cached field is no longer null.
                if (State == null)
                    m_xmlStorage = new XElement("settings");
                // A new element built from a bool holds lowercase true or false, while an update
                // stores True or False from ToString; the getter reads both. Changes stay in
                // memory until SaveState sends them to the container.
                if (State.Element("isactive") == null)
                    State.Add(new XElement("isactive", value));
                else
                    State.Element("isactive").Value = value.ToString();
            }
        }

        protected void SaveSettings_Click(object sender, EventArgs e)
        {
            (_WebletContainer as IWebletActions).DisplaySettings(false);
        }

        /// <summary>
        /// Serializes the settings element into a string for the container. When no settings exist,
        /// nothing is saved.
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
            gridMyTasks.DataBind();
        }

        //*********************************************************
        //
        // gridMyTasks_Sorting Method
        // 
        // This event is fired when the sort action is performed
        // on the grid control
        //
        //*********************************************************
        protected void gridMyTasks_Sorting(object sender, GridViewSortEventArgs e)
        {
            // The first click stores false, and each later click flips the value: false, true,
            // false.
            if (this.ViewState["GridSortDirection"] != null)
                if (!((bool)this.ViewState["GridSortDirection"]))
                    this.ViewState["GridSortDirection"] = true;
                else
                    this.ViewState["GridSortDirection"] = false;
            else
                this.ViewState["GridSortDirection"] = false;
            // Kept so that tasksSource_Selecting can send it as sortField.
            this.ViewState["SortExpression"] = e.SortExpression;
            // Cancelling keeps the grid from sorting on its own. The sort reaches the data source
            // through the parameters on rebind.
            e.Cancel = true;
            BindGrid();
        }

        //*********************************************************
        //
        // gridMyTasks_PageIndexChanging Method
        // 
        // This event is fired when the page is changed to another page
        // on the grid control
        //
        //*********************************************************
        protected void gridMyTasks_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // PageIndex is set before rebinding because tasksSource_Selecting derives the start
            // row from it.
            gridMyTasks.PageIndex = e.NewPageIndex;
            BindGrid();
        }

        protected void tasksSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            Microsoft.InformationSecurity.RiskManagement.ISRMWeb.UserControls.SearchFilterResult result = new Microsoft.InformationSecurity.RiskManagement.ISRMWeb.UserControls.SearchFilterResult();
            result.FieldName = "AssignedTo";
            result.Operator = "=";
            // Values has a single entry, the person id as text, so the filter is AssignedTo equal
            // to the current user.
            result.Values = new string[] { ((CISFIdentity)Page.User.Identity).PersonId.ToString() };

            // ObjectDataSource raises Selecting twice, once for the count and once for the rows.
            // Parameters are added on the row call, and on a count call that has none yet (Mono's
            // ObjectDataSource hands the count call a dictionary of its own).
            if (!e.ExecutingSelectCount || e.InputParameters.Count == 0)
            {
                e.Arguments.MaximumRows = gridMyTasks.PageSize;
                // The start row is one-based: page 0 with size 10 gives 1, and page 1 gives 11.
                e.Arguments.StartRowIndex = (gridMyTasks.PageIndex * gridMyTasks.PageSize) + 1;
                e.InputParameters.Add("field", result.FieldName);
                e.InputParameters.Add("soperator", result.Operator);
                e.InputParameters.Add("values", result.Values);
                if (this.ViewState["SortExpression"] == null)
                    e.InputParameters.Add("sortField", "TaskStatus");
                else
                    e.InputParameters.Add("sortField", this.ViewState["SortExpression"]);
                // The raw view state value is passed: null before any sort click, false after the
                // first click, and true after the second.
                e.InputParameters.Add("sortDescending", this.ViewState["GridSortDirection"]);
                // True for users outside the TrustedTaskUser role.
                e.InputParameters.Add("isTaskUser", !Context.User.IsInRole(Common.Utility.GetConfigurationValue("TrustedTaskUser")));
                e.InputParameters.Add("personID", ((CISFIdentity)Page.User.Identity).PersonId);
                e.InputParameters.Add("isActiveTasksOnly", false);
            }
            
        }

        /// <summary>
        /// Replaces every error raised on the page with a generic 500 HttpException that carries
        /// neither the original message nor the original status code.
        /// </summary>
        public void Page_Error(object sender, EventArgs e)
        {
            //Catch any other unhandled exceptions
            throw new HttpException(500, "Unhandled Exception.");
        }
    }
}

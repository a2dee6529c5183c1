using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ServiceModel;
using Microsoft.InformationSecurity.CISF.Security.Principal;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Common;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Tasks
{
    /// <summary>
    /// Admin page for task groups. The group list is kept in ViewState and changed in place after
    /// each successful service call, so it is not reloaded on every postback.
    /// </summary>
    public class managegroups : System.Web.UI.Page
    {
        #region Data Members

        protected System.Web.UI.UpdateProgress uprProgress;
        protected Label lblPageHeader;

        protected UpdatePanel upnlAddGroup;
        protected Label lblErrorMessage;
        protected Label lblGroupName;
        protected TextBox txtNewGroup;
        protected RequiredFieldValidator rfvGroupName;
        protected ValidationSummary validationSummary;
        protected Button btnNewGroup;
        protected AjaxControlToolkit.FilteredTextBoxExtender fteGroup;
        protected AjaxControlToolkit.TextBoxWatermarkExtender waterMarkGroup;

        protected UpdatePanel upnlGridView;
        protected GridView GridView1;

        /// <summary>
        /// Holds the Groups information displayed in the grid
        /// </summary>
        List<Group> lstGroups = null;

        #endregion

        #region Functions

        public void Page_Error(object sender, EventArgs e)
        {
            if (Server.GetLastError() is HttpException)
            {
                HttpException exc = (HttpException)Server.GetLastError();
                throw new HttpException(exc.GetHttpCode(), Server.GetLastError().Message);
            }
            else//Catch any other unhandled exceptions
                throw new HttpException(500, "Unhandled Exception.");
        }         

        /// <summary>
        /// Fires when the page is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only task administrators may use this page. Everyone else gets a 403 before any
            // service call is made.
            if (!Context.User.IsInRole(Utility.GetConfigurationValue("TaskAdmin")))
                throw new HttpException(403, "Requires Task Administrator Role");

            //if viewstate is null
            if (ViewState["Groups"] == null)
            {
                //instantiate the groups list
                lstGroups = new List<Group>();
                //create a tasks serviceclient
                TasksServiceClient client = new TasksServiceClient();
                try
                {
                    //get all groups
                    lstGroups.AddRange(client.GetActiveGroups());
                }
                catch
                {
                    //release the client before the error reaches Page_Error
                    client.Abort();
                    throw;
                }
                //save the viewstate
                ViewState["Groups"] = lstGroups;
                //close the client
                client.Close();
            }
            else
            {
                //get the lstGroups from viewstate
                lstGroups = (List<Group>)ViewState["Groups"];
            }

            // The first request binds and sets the header. Postbacks rebind in their own event
            // handlers.
            if (!Page.IsPostBack)
            {
                //Bind the grid to the result set
                DoDataBind();
                lblPageHeader.Text = "Manage Task Groups";
            }            
        }

        /// <summary>
        /// Fires when a data bound row is generated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_OnRowDataBound(object sender, GridViewRowEventArgs e)
        {
            //if the row is datarow
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                //iterate each control in the row
                foreach (Control c in e.Row.Cells[1].Controls)
                {
                    //if we are working with link button
                    if (c.GetType().BaseType.Equals(typeof(LinkButton)))
                    {
                        //cast to link button
                        LinkButton lnkButton = (LinkButton)c;
                        //cehck if it is delete button
                        if (lnkButton.CommandName == "Delete")
                            //ask for js confirmation
                            lnkButton.OnClientClick =
                                "return confirm('" + Utility.GetResourceString(
                                    "Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages", "GRP_DEL_CONFIRM", Utility.JavaScriptEncoding) + "');";
                    }
                }
            }
        }

        /// <summary>
        /// Fires when a sorting event happens in the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_OnSorting(object sender, GridViewSortEventArgs e)
        {

            // Once a direction has been stored, every sort click inverts it, whatever column was
            // clicked. The first click keeps the direction the GridView proposes.
            if (ViewState["GridSortDirection"] != null)
                if (ViewState["GridSortDirection"].ToString() == SortDirection.Ascending.ToString())
                    e.SortDirection = SortDirection.Descending;
                else
                    e.SortDirection  = SortDirection.Ascending;

            // Sorts the ViewState list in place. The new order persists to later postbacks only if
            // the list is saved again; here it is not saved back explicitly.
            lstGroups.Sort(new GroupComparer(e.SortDirection, e.SortExpression));
            ViewState["GridSortDirection"] = e.SortDirection;
            ViewState["GridSortExpression"] = e.SortExpression;
            DoDataBind();
        }      

        /// <summary>
        /// Binds the grid
        /// </summary>
        void DoDataBind()
        {
            //assign the data source of the grid
            GridView1.DataSource = lstGroups;
            //for data binding to work
            GridView1.Columns[6].Visible = true;
            //do the data bind
            GridView1.DataBind();
            //unset it again
            GridView1.Columns[6].Visible = false;
        }       

        /// <summary>
        /// Fires when the user clicks the Edit button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_OnRowEditing(object sender, GridViewEditEventArgs e)
        {
            //do not need to populate objects in this operation since we are not
            //going to post back after this link button click

            //put the grid in edit mode with the index
            GridView1.EditIndex = e.NewEditIndex;
            //bind the grid again
            DoDataBind();
        }

        /// <summary>
        /// Fires when the data is in edit mode and the user clicks Save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_OnRowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            //get the group id from the grid
            int groupId = int.Parse(GridView1.Rows[e.RowIndex].Cells[6].Text);

            //if the group id is not aunthenticated user's id
            if (groupId> 0)
            {
                //used for rollback of the changes in case of exception
                string old = "";
                Group grp = null;
                //get the new name from textbox
                string newName = ((TextBox)GridView1.Rows[e.RowIndex].Cells[2].FindControl("NameTextBox")).Text;

                //iterate the collection and ensure no other group in the collection has the same name and
                //take a reference of the one being edited
                foreach (Group g in lstGroups)
                {
                    //if there is another group that had the same name
                    if (g.Name == newName && g.ID != groupId)
                    {
                        //cancel the event
                        e.Cancel = true;
                        //return
                        return;
                    }
                    // The same loop rejects a name taken by another group and finds the edited
                    // group. If the name is a duplicate, the edit is cancelled silently and the
                    // grid is not rebound.
                    if (g.ID == groupId)
                        grp = g;
                }

                //if the referenced group is found
                if(grp!= null)
                {
                    //take a backup of the old name of the group
                    old = grp.Name;
                    //set the new name
                    grp.Name = newName;
                    //set the name of the user
                    grp.LastUpdatedBy = Utility.GetUserFullName();
                    //set the date and time of update
                    grp.LastUpdatedDate = DateTime.UtcNow;
                    //get the person id
                    grp.PersonID = ((CISFIdentity)User.Identity).PersonId;
                    //create a client
                    TasksServiceClient client = new TasksServiceClient();
                    // The local name change is undone on any failure. LastUpdatedBy,
                    // LastUpdatedDate and PersonID keep their new values.
                    try
                    {
                        //update the group
                        client.UpdateGroup(grp);
                        //turn of the modification of the grid to read only
                        GridView1.EditIndex = -1;
                    }
                    //handle fault exceptions
                    catch (FaultException<ExceptionDetail> fex)
                    {
                        //rollback the edit to the group
                        grp.Name = old;
                        //if the exception was argument ornull
                        if (fex.Detail.Type == typeof(System.ArgumentException).ToString() ||
                            fex.Detail.Type == typeof(System.ArgumentNullException).ToString())
                        {
                            //show error message
                            Utility.ShowMessage(Master, fex.Message.ToString(), "Error", true);
                        }
                        else
                            //show unknown error
                            Utility.ShowMessage(Master,
                                Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                                "GRP_SAVE_UNKWNERR"), "Error", true);
                    }
                    //handle any other exceptions
                    catch
                    {
                        //a failed call may have faulted the client, which Close would then throw on
                        client.Abort();
                        //show unknown error
                        grp.Name = old;
                        Utility.ShowMessage(Master,
                            Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                            "GRP_SAVE_UNKWNERR"), "Error", true);
                    }
                    //save to viewstate
                    ViewState["Groups"] = lstGroups;
                    //close the client
                    client.Close();
                }
            }
            //rebind the grid
            DoDataBind();
        }

        /// <summary>
        /// Fires when the edit mode is cancelled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_OnRowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            //set the index to null to turn off grid modification
            GridView1.EditIndex = -1;
            //rebind to refresh data
            DoDataBind();
        }

        /// <summary>
        /// Fires when the row is deleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridView1_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            //get the group id from the grid
            int groupId = int.Parse(GridView1.Rows[e.RowIndex].Cells[6].Text);

            //check if the group id is valid
            if (groupId > 0)
            {
                // Column 6 holds the group ID. DoDataBind makes it visible only while binding, so
                // the cell text is rendered for this lookup.
                Group g = null;

                //iterate to find the group that is being edited
                foreach (Group tmp in lstGroups)
                {
                    if (tmp.ID == groupId)
                    {
                        g = tmp;
                        break;
                    }
                }
                //if group found
                if (g != null)
                {
                    //create a client
                    TasksServiceClient client = new TasksServiceClient();

                    //set the modified by for auditing
                    g.LastUpdatedBy = Utility.GetUserFullName();
                    //get the person if from the logged in user
                    g.PersonID = ((CISFIdentity)User.Identity).PersonId;
                    // The group is removed locally only after the service delete succeeds. On
                    // failure it stays in the list.
                    try
                    {
                        //delete the group
                        client.DeleteGroup(g);
                        //remove from the viewstate list
                        lstGroups.Remove(g);
                        ViewState["Groups"] = lstGroups;
                    }
                    //handle fault exception from service
                    catch (FaultException<ExceptionDetail> fex)
                    {
                        //if argument or argument null exception
                        if (fex.Detail.Type == typeof(System.ArgumentException).ToString() ||
                            fex.Detail.Type == typeof(System.ArgumentNullException).ToString())
                        {
                            //show the error exception
                            Utility.ShowMessage(Master, fex.Message.ToString(), "Error", true);
                        }
                        else
                            //unknown error
                            Utility.ShowMessage(Master,
                                Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                                "GRP_SAVE_UNKWNERR"), "Error", true);
                    }
                    //handle any other exceptions
                    catch
                    {
                        //a failed call may have faulted the client, which Close would then throw on
                        client.Abort();
                        //unknown error
                        Utility.ShowMessage(Master,
                            Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                            "GRP_SAVE_UNKWNERR"), "Error", true);
                    }
                    //close the service client
                    client.Close();
                }
            }
            //rebind the grid
            DoDataBind();
        }

        /// <summary>
        /// Fires when the add button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnNewGroup_Click(object sender, EventArgs e)
        {
            //iterate to find if there is another group that has the same name
            foreach (Group g in lstGroups)
            {
                //another group had the same name
                if (g.Name == txtNewGroup.Text)
                {
                    //show error
                    Utility.ShowMessage(Master,
                        Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                        "GRP_EXISTS"), "Error", true);
                    //return
                    return;
                }

            }
            //instantiate new group
            Group grp = new Group();
            //get the name of the group
            grp.Name = txtNewGroup.Text;
            //set the last updated for audit purposes
            grp.LastUpdatedBy = Utility.GetUserFullName();
            //set up the date and time of update
            grp.LastUpdatedDate = DateTime.UtcNow;
            //set the number of tasks to 0
            grp.TaskCount = 0;
            //make it active
            grp.Active = true;
            //get the person id of the logged in user
            grp.PersonID = ((CISFIdentity)User.Identity).PersonId;

            //create the client
            TasksServiceClient client = new TasksServiceClient();
            // The name check above is exact and case-sensitive, so names differing only in case
            // pass here and are left to the service.
            try
            {
                //add the group and set the id it gets from the database
                grp.ID = client.AddGroup(grp);
                //add the group to viewstate
                lstGroups.Add(grp);
                // The list is saved back to ViewState only after the service has returned the new
                // ID.
                ViewState["Groups"] = lstGroups;
                //clear the text box
                txtNewGroup.Text = "";
            }
            //handle fault exceptions
            catch (FaultException<ExceptionDetail> fex)
            {
                //if exception was argument or argumennt null
                if (fex.Detail.Type == typeof(System.ArgumentException).ToString() ||
                    fex.Detail.Type == typeof(System.ArgumentNullException).ToString())
                {
                    //show error message
                    Utility.ShowMessage(Master, fex.Message.ToString(), "Error", true);
                }
                else
                    //show unknown error
                    Utility.ShowMessage(Master,
                        Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                        "GRP_SAVE_UNKWNERR"), "Error", true);
            }
            //handle any other exceptions
            catch
            {
                //a failed call may have faulted the client, which Close would then throw on
                client.Abort();
                //show unknown error
                Utility.ShowMessage(Master,
                    Utility.GetResourceString("Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Resources.TaskMessages",
                    "GRP_SAVE_UNKWNERR"), "Error", true);
            }
            //close the client
            client.Close();
            //rebind the sgrid
            DoDataBind();
        }

        #endregion
    }
}

using System.Web;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.RiskService;
using System.ServiceModel.Security;
using System;
using System.Data.SqlClient;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets
{
    //This class is used as a custom datasource for the object data source control that lists the recent risks.
    public class RecentRiskDataSource
    {
        /// <summary>
        /// Parameterless constructor so that ObjectDataSource can create the instance itself.
        /// </summary>
        public RecentRiskDataSource()
        {
        }

        //Returns the number of records that would be returned by GetSearchResult for a specific set of search criteria.
        public int GetSearchResultCount(string fieldName, string fieldoperator, string sortField, int sortAscDesc, string value1, string value2, int personID, int isRoleFilter)
        {
            //Get the wcf proxy
            RiskService.ManageRiskClient contentProxy = new ManageRiskClient();


            int count;
            try
            {
                //Call the wcf service and save the result
                count = contentProxy.BasicSearchRiskCount(fieldName, fieldoperator, value1, value2, personID, isRoleFilter);
            }
            catch
            {
                //release the proxy before the error reaches the page
                contentProxy.Abort();
                throw;
            }

            // The count is stored per request so that the RecentRisks widget can show its "No
            // Active Risks." message after binding.
            contentProxy.Close();

            if (!HttpContext.Current.Items.Contains("risksRowCount"))
                HttpContext.Current.Items.Add("risksRowCount", count);
            else
                HttpContext.Current.Items["risksRowCount"] = count;
            //return the count back
            return count;
        }

        //Returns data in the form of RiskInformation array based on the search criteria, sort criteria and number of rows that should be returned
        public RiskInformation[] GetSearchResult(string fieldName, string fieldoperator, string sortField, int sortAscDesc, string value1, string value2, int maximumRows, int startRowIndex, int personID, int isRoleFilter)
        {
            // Stays null when the service denies access, and the grid then binds to no rows.
            RiskInformation[] returnData = null;

            //Get the wcf proxy
            ManageRiskClient contentProxy = new ManageRiskClient();

            try
            {
                //Call the wcf service and save the result
                returnData = contentProxy.BasicSearchRisk(fieldName, fieldoperator, sortField, sortAscDesc, maximumRows, startRowIndex, value1, value2, personID, isRoleFilter);
                contentProxy.Close();
            }
            catch (SecurityAccessDeniedException)
            {
                // An access-denied fault is swallowed and the page error is cleared, so the widget
                // renders empty instead of failing.
                HttpContext.Current.Server.ClearError(); 
                contentProxy.Abort();
            }
            //return the val back
            return returnData;
        }
    }
}

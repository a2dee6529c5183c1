/*
 * Orders NotificationContent items for a sortable grid. A NotificationContentComparer is built
 * with a direction and a column expression and then handed to a sort, which calls Compare for each
 * pair. The expression picks the field that is compared, and the direction decides whether the
 * pair is compared as given or swapped.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Common;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.NotificationsService;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Tasks
{
    class NotificationContentComparer : IComparer<NotificationContent>
    {
        /// <summary>
        /// The only constructor overwrites both of these initial values, so the direction and the
        /// expression always come from the caller.
        /// </summary>
        SortDirection sortDir = SortDirection.Ascending;
        string sortExpr = ""; 
        public NotificationContentComparer(SortDirection sortDirection, string sortExpression)
        {
            sortDir = sortDirection;
            sortExpr = sortExpression; 
        }

        /// <summary>
        /// Returns a negative, zero or positive value as x sorts before, with or after y. Each case
        /// gets descending order by swapping the two operands, never by negating a result.
        /// </summary>
        public int Compare(NotificationContent x, NotificationContent y)
        {
            //INTENTIONALLY EXCLUDE THE HIDDEN COLUMN
            switch (sortExpr)
            {
                // Names compare with the current culture and ignore case, so "alpha" and "Alpha"
                // tie.
                case "Name":
                    if (sortDir == SortDirection.Ascending)
                        return StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name);
                    else
                        return StringComparer.CurrentCultureIgnoreCase.Compare(y.Name, x.Name);
                case "LastUpdatedBy":
                    if (sortDir == SortDirection.Ascending)
                        return StringComparer.CurrentCultureIgnoreCase.Compare(x.LastUpdatedBy, y.LastUpdatedBy);
                    else
                        return StringComparer.CurrentCultureIgnoreCase.Compare(y.LastUpdatedBy, x.LastUpdatedBy);
                case "LastUpdatedDate":
                    if (sortDir == SortDirection.Ascending)
                        return DateTime.Compare(x.LastUpdatedDate, y.LastUpdatedDate);
                    else
                        return DateTime.Compare(y.LastUpdatedDate, x.LastUpdatedDate);
                // Counts are compared with explicit branches. For counts 3 and 7, ascending gives
                // -1, and descending swaps the operands and gives 1.
                case "NotificationsCount":
                    if (sortDir == SortDirection.Ascending)
                    {
                        if (x.NotificationsCount > y.NotificationsCount)
                            return 1;
                        else
                            if (x.NotificationsCount < y.NotificationsCount)
                                return -1;
                        return 0;
                    }
                    else
                    {
                        if (y.NotificationsCount > x.NotificationsCount)
                            return 1;
                        else
                            if (y.NotificationsCount < x.NotificationsCount)
                                return -1;
                        return 0;
                    }
                // Boolean CompareTo puts false before true, so ascending order lists entries with
                // IsHtml false ahead of those with true.
                case "IsHtml":
                    if (sortDir == SortDirection.Ascending)
                        return x.IsHtml.CompareTo(y.IsHtml);
                    else
                        return y.IsHtml.CompareTo(x.IsHtml);
                // Any other expression, including an empty one, makes every pair tie, so the sort
                // decides the order.
                default:
                    return 0;
            }
        }
    }
}

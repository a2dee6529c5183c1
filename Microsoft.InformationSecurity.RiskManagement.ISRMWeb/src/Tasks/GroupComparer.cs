/*
 * Orders task groups for a grid sort. The constructor fixes the direction and the column name, and
 * Compare swaps its operands for descending order so that every case makes only an ascending
 * comparison. A column name with no case makes every pair equal.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService;

namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Tasks
{
    /// <summary>
    /// Sorts task groups by the grid column named in sortExpr. Descending order is produced by
    /// swapping the operands.
    /// </summary>
    class GroupComparer : IComparer<Group>
    {
        SortDirection sortDir = SortDirection.Ascending;
        string sortExpr = "";
        public GroupComparer(SortDirection sortDirection, string sortExpression)
        {
            sortDir = sortDirection;
            sortExpr = sortExpression;
        }

        public int Compare(Group x, Group y)
        {
            // A descending sort by TaskCount with x = 3 and y = 5 compares 5 to 3 and gets 1, so
            // the group with 3 tasks sorts after the one with 5.
            if (sortDir == SortDirection.Descending)
            {
                Group swap = x;
                x = y;
                y = swap;
            }

            //INTENTIONALLY EXCLUDE THE HIDDEN COLUMN
            switch (sortExpr)
            {
                case "Name":
                    // The comparison uses the current culture and ignores case, and a null name
                    // sorts before any other name.
                    return StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name);
                case "LastUpdatedBy":
                    return StringComparer.CurrentCultureIgnoreCase.Compare(x.LastUpdatedBy, y.LastUpdatedBy);
                case "LastUpdatedDate":
                    return DateTime.Compare(x.LastUpdatedDate, y.LastUpdatedDate);
                case "TaskCount":
                    return x.TaskCount.CompareTo(y.TaskCount);
                case "Active":
                    // In ascending order, false sorts before true.
                    return x.Active.CompareTo(y.Active);
                default:
                    return 0;
            }
        }
    }
}

/*
 * Opens each widget through portal.axd as a given domain user and reads grid columns from the
 * returned HTML with Column. Paging and sorting are driven by WebForm postbacks that name the grid
 * and pass a Page$n or Sort$field argument. The same page object is posted back in turn, so each
 * sort posts from the state the previous one left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The dashboard widgets over HTTP, each loaded by the stand-in portal host.</summary>
    public class WidgetsTests
    {
        const string TasksWidget = "portal.axd?weblet=~/Widgets/Tasks.ascx", RisksWidget = "portal.axd?weblet=~/Widgets/RecentRisks.ascx";

        /// <summary>The text of one column of the grid's data rows, in order.</summary>
        static List<string> Column(WebForm page, int column)
        {
            // Takes rows that open with a cell, drops any row holding a <span> or a __doPostBack
            // call, and returns the inner HTML of the requested cell of each remaining row.
            return Regex.Matches(page.Html, @"(?s)<tr>\s*<td>(.*?)</tr>").Cast<Match>()
                .Where(row => !row.Value.Contains("<span>") && !row.Value.Contains("__doPostBack"))
                .Select(row => Regex.Matches(row.Value, "<td>(.*?)</td>")[column].Groups[1].Value).ToList();
        }

        static void AssertOrdered(List<string> values, bool descending)
        {
            // Ordinal, so uppercase sorts before lowercase; the list must equal its own sorted
            // form, reversed when descending.
            var sorted = values.OrderBy(v => v, System.StringComparer.Ordinal).ToList();
            if (descending) sorted.Reverse();
            Assert.Equal(sorted, values);
        }

        [Fact]
        public void TheTasksWidgetPagesAndSortsTheSignedInUsersTasks()
        {
            WebForm page = WebForm.Open(TasksWidget, @"CORP\jdoe");
            List<string> first = Column(page, 0);
            Assert.Equal(5, first.Count);
            // Page$2 on the grid's event target gives the second page: 5 plus 3 rows, with no
            // overlap.
            List<string> second = Column(page.PostBack("weblet$gridMyTasks", "Page$2"), 0);
            Assert.Equal(3, second.Count);
            Assert.Empty(first.Intersect(second));
            Assert.DoesNotContain("Collect SOC 2 report", first.Concat(second));

            AssertOrdered(Column(page.PostBack("weblet$gridMyTasks", "Sort$Title"), 0), false);
            // Posting the same sort again reverses the order.
            AssertOrdered(Column(page.PostBack("weblet$gridMyTasks", "Sort$Title"), 0), true);

            // Another user sees only their own 3 tasks.
            Assert.Equal(3, Column(WebForm.Open(TasksWidget, @"CORP\asmith"), 0).Count);
        }

        [Fact]
        public void TheRecentRisksWidgetPagesAndSortsTheRisksOfTheLastDays()
        {
            WebForm page = WebForm.Open(RisksWidget, @"CORP\asmith");
            List<string> first = Column(page, 3), ids = Column(page, 0);
            Assert.Equal(5, first.Count);
            // Dates are reformatted as yyyy-MM-dd so that ordinal order equals date order; the
            // first page is expected in ascending date order.
            AssertOrdered(first.Select(d => System.DateTime.Parse(d).ToString("yyyy-MM-dd")).ToList(), false);
            ids.AddRange(Column(page.PostBack("weblet$gridMyRisks", "Page$2"), 0));
            // Both pages together hold ids 1 to 7, once each.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, ids.OrderBy(id => id));

            AssertOrdered(Column(page.PostBack("weblet$gridMyRisks", "Sort$Title"), 1), false);
            AssertOrdered(Column(page.PostBack("weblet$gridMyRisks", "Sort$Title"), 1), true);

            // Another user sees 4 risks.
            Assert.Equal(4, Column(WebForm.Open(RisksWidget, @"CORP\jdoe"), 0).Count);
        }

        [Fact]
        public void UsersWithoutTheRoleAreToldSoAndNoRecentRisksAreSaid()
        {
            WebForm tasks = WebForm.Open(TasksWidget, @"CORP\guest");
            Assert.Contains("Insufficient permissions to view tasks.", tasks.Text);
            // The grid is not rendered at all for a user without the role.
            Assert.DoesNotContain("gridMyTasks", tasks.Html);

            WebForm risks = WebForm.Open(RisksWidget, @"CORP\guest");
            Assert.Contains("You are not authorized to view the data.", risks.Text);
            Assert.DoesNotContain("gridMyRisks", risks.Html);

            // This user is shown the no-risks message rather than the authorization message.
            Assert.Contains("No Active Risks.", WebForm.Open(RisksWidget, @"CORP\mlee").Text);
        }
    }
}

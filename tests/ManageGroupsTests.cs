/*
 * Drives the group management page through WebForm: it opens the page as different accounts, posts
 * back the add button and grid commands, and scrapes the group names from the rendered grid.
 * PostBack updates the same WebForm in place, so later calls see the state left by earlier ones,
 * including the sort direction. The last test checks the comparer classes directly, without the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.NotificationsService;
using Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Tasks;
using Group = Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService.Group;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Tasks/managegroups.aspx over HTTP, signed in as the users of the stand-in AuthZ service.</summary>
    public class ManageGroupsTests
    {
        const string Page = "Tasks/managegroups.aspx", Grid = "ctl00$MainContent$GridView1";

        /// <summary>The group names of the grid's rows, in order.</summary>
        static List<string> Names(WebForm page)
        {
            // Takes the first table whose tag mentions GridView1, up to its first closing tag. It
            // skips the header row and reads the third cell (index 2) of each row whose tr tag has
            // no attributes.
            string grid = Regex.Match(page.Html, "(?s)<table[^>]*GridView1.*?</table>").Value;
            return Regex.Matches(grid, "(?s)<tr>(.*?)</tr>").Cast<Match>().Skip(1)
                .Select(row => Regex.Matches(row.Value, "(?s)<td>(.*?)</td>")[2].Groups[1].Value.Trim()).ToList();
        }

        static WebForm Add(WebForm page, string name)
        {
            // The two nulls leave no event target, so the post reads as a click on the Add button,
            // sent through its name and value.
            return page.PostBack(null, null, ("ctl00$MainContent$txtNewGroup", name), ("ctl00$MainContent$btnNewGroup", "Add"));
        }

        [Fact]
        public void OnlyTaskAdministratorsAreSignedInToTheGroups()
        {
            WebForm page = WebForm.Open(Page, @"CORP\jdoe");
            Assert.Equal(200, page.Status);
            Assert.Contains("Manage Task Groups", page.Text);
            Assert.Contains("Compliance Reviews", Names(page));

            Assert.Equal(403, WebForm.Open(Page, @"CORP\asmith").Status);
            Assert.Equal(403, WebForm.Open(Page, "nobody").Status);
        }

        [Fact]
        public void GroupsAreAddedSortedRenamedAndDeletedThroughThePage()
        {
            string name = Database.Unique("Audit");
            WebForm page = Add(WebForm.Open(Page, @"CORP\jdoe"), name);
            Assert.Contains(name, Names(page));
            // The name goes into a regular expression unescaped, which works because Unique names
            // hold only letters, hex digits and a space. A new group shows a task count of 0.
            Assert.Matches("<td>" + name + "</td><td>0</td><td>Jane Doe</td>", page.Html);
            Assert.Contains(name, Names(WebForm.Open(Page, @"CORP\jdoe")));

            // The first Sort$Name post sorts ascending, and the second one, on the same page,
            // reverses the order.
            List<string> ascending = Names(page.PostBack(Grid, "Sort$Name"));
            Assert.Equal(ascending.OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase), ascending);
            List<string> descending = Names(page.PostBack(Grid, "Sort$Name"));
            Assert.Equal(Enumerable.Reverse(ascending), descending);

            // Row indexes come from Names in the order currently shown, so Edit$ and Delete$
            // address the row where the name appears.
            page.PostBack(Grid, "Edit$" + Names(page).IndexOf(name));
            // The edited row renders its Update link as __doPostBack with HTML-encoded quotes. The
            // captured target is posted with the row's name box set to the new name.
            page.PostBack(Regex.Match(page.Html, @"__doPostBack\(&#39;([^&]+)&#39;,&#39;&#39;\)"">Update<").Groups[1].Value, null, (page.InputName("NameTextBox"), name + " renamed"));
            Assert.Contains(name + " renamed", Names(page));
            Assert.Contains(name + " renamed", Names(WebForm.Open(Page, @"CORP\jdoe")));

            page.PostBack(Grid, "Delete$" + Names(page).IndexOf(name + " renamed"));
            Assert.DoesNotContain(name + " renamed", Names(page));
            Assert.DoesNotContain(name + " renamed", Names(WebForm.Open(Page, @"CORP\jdoe")));
        }

        [Fact]
        public void ADuplicateNameAndARefusedDeleteShowTheirMessages()
        {
            // "Compliance Reviews" already exists, so adding it again is refused with a message.
            // Because it still has tasks, its delete is also refused and the row stays.
            WebForm page = Add(WebForm.Open(Page, @"CORP\jdoe"), "Compliance Reviews");
            Assert.Contains("Error: A group with this name already exists.", page.Text);

            page.PostBack(Grid, "Delete$" + Names(page).IndexOf("Compliance Reviews"));
            Assert.Contains("Error: The group Compliance Reviews still has tasks and cannot be deleted.", page.Text);
            Assert.Contains("Compliance Reviews", Names(page));
        }

        [Fact]
        public void TheUpdateTimesGetTheUtcToLocalBehaviourThatScriptManagerServes()
        {
            WebForm page = WebForm.Open(Page, @"CORP\jdoe");
            // The page must create the behaviour with format g on an element whose ID ends in
            // lblUpdated. Every ScriptResource.axd script it references is then fetched and
            // searched for the class registration. Each src is HTML-decoded first because the
            // attribute encodes its ampersands.
            Assert.Matches(@"UTCToLocalExtenderBehavior, \{""DateTimeFormatString"":""g""\}, null, null, \$get\(""[^""]*lblUpdated", page.Html);
            string scripts = string.Concat(Regex.Matches(page.Html, "src=\"/(ScriptResource.axd[^\"]*)\"").Cast<Match>()
                .Select(script => WebForm.Open(System.Net.WebUtility.HtmlDecode(script.Groups[1].Value), @"CORP\jdoe").Html));
            Assert.Contains("UTCToLocalExtenderBehavior.registerClass(", scripts);
        }

        [Fact]
        public void TheComparersSortByTheirColumnInEitherDirection()
        {
            var groups = new List<Group>
            {
                new Group { Name = "beta", LastUpdatedBy = "Zoe", LastUpdatedDate = new DateTime(2026, 3, 1), TaskCount = 1 },
                new Group { Name = "Alpha", LastUpdatedBy = "amy", LastUpdatedDate = new DateTime(2026, 1, 1), TaskCount = 7 },
                new Group { Name = "gamma", LastUpdatedBy = "Bob", LastUpdatedDate = new DateTime(2026, 2, 1), TaskCount = 3 }
            };
            // Name ascending gives Alpha, beta, gamma, and TaskCount descending gives 7, 3, 1.
            // LastUpdatedDate ascending puts the earliest first: Alpha, gamma, beta.
            groups.Sort(new GroupComparer(SortDirection.Ascending, "Name"));
            Assert.Equal(new[] { "Alpha", "beta", "gamma" }, groups.Select(g => g.Name));
            groups.Sort(new GroupComparer(SortDirection.Descending, "TaskCount"));
            Assert.Equal(new[] { 7, 3, 1 }, groups.Select(g => g.TaskCount));
            groups.Sort(new GroupComparer(SortDirection.Ascending, "LastUpdatedDate"));
            Assert.Equal(new[] { "Alpha", "gamma", "beta" }, groups.Select(g => g.Name));
            // Both groups keep the default ID of zero, so the ID comparison yields 0.
            Assert.Equal(0, new GroupComparer(SortDirection.Ascending, "ID").Compare(groups[0], groups[1]));

            var templates = new List<NotificationContent>
            {
                new NotificationContent { Name = "b", LastUpdatedBy = "Zoe", NotificationsCount = 2, IsHtml = true },
                new NotificationContent { Name = "A", LastUpdatedBy = "amy", NotificationsCount = 10, IsHtml = false }
            };
            // Descending by LastUpdatedBy puts the capitalised name before the lower-case one, the
            // reverse of an ordinal comparison, where capitals sort first.
            templates.Sort(new NotificationContentComparer(SortDirection.Descending, "LastUpdatedBy"));
            Assert.Equal(new[] { "Zoe", "amy" }, templates.Select(t => t.LastUpdatedBy));
            // Counts compare as numbers, so 2 comes before 10, where as strings "10" would sort
            // first. Descending IsHtml puts true before false.
            templates.Sort(new NotificationContentComparer(SortDirection.Ascending, "NotificationsCount"));
            Assert.Equal(new[] { 2, 10 }, templates.Select(t => t.NotificationsCount));
            templates.Sort(new NotificationContentComparer(SortDirection.Descending, "IsHtml"));
            Assert.Equal(new[] { true, false }, templates.Select(t => t.IsHtml));
        }
    }
}

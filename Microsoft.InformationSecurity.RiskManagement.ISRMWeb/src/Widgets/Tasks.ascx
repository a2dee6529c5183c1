<%@ Control Language="C#" Inherits="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets.Tasks" %>
<asp:Label ID="lblResults" runat="server" />
<asp:Panel ID="SettingsPanel" runat="server" Visible="false">
    <asp:Button ID="btnSaveSettings" runat="server" Text="Save" OnClick="SaveSettings_Click" />
</asp:Panel>
<asp:Panel ID="Panel1" runat="server">
    <asp:GridView ID="gridMyTasks" runat="server" DataSourceID="tasksSource" AutoGenerateColumns="false"
        AllowPaging="true" AllowSorting="true" PageSize="5"
        OnSorting="gridMyTasks_Sorting" OnPageIndexChanging="gridMyTasks_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="Title" HeaderText="Task" SortExpression="Title" />
            <asp:BoundField DataField="TaskStatus" HeaderText="Status" SortExpression="TaskStatus" />
            <asp:BoundField DataField="DueDate" HeaderText="Due" SortExpression="DueDate" DataFormatString="{0:d}" />
        </Columns>
    </asp:GridView>
</asp:Panel>
<asp:ObjectDataSource ID="tasksSource" runat="server" EnablePaging="true"
    TypeName="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.TasksService.TasksServiceClient"
    SelectMethod="SearchTasks" SelectCountMethod="SearchTasksCount" OnSelecting="tasksSource_Selecting" />

<%@ Control Language="C#" Inherits="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets.RecentRisks" %>
<asp:Label ID="lblResults" runat="server" />
<asp:Panel ID="SettingsPanel" runat="server" Visible="false">
    <asp:Button ID="btnSaveSettings" runat="server" Text="Save" OnClick="SaveSettings_Click" />
</asp:Panel>
<asp:Panel ID="Panel1" runat="server" OnLoad="LoadMyRisks">
    <asp:GridView ID="gridMyRisks" runat="server" DataSourceID="risksSource" AutoGenerateColumns="false"
        AllowPaging="true" AllowSorting="true" PageSize="5" EmptyDataText="No Active Risks."
        OnSorting="gridMyRisks_Sorting" OnPageIndexChanging="gridMyRisks_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="RiskID" HeaderText="ID" SortExpression="RiskID" />
            <asp:BoundField DataField="Title" HeaderText="Risk" SortExpression="Title" />
            <asp:BoundField DataField="RiskStatus" HeaderText="Status" SortExpression="RiskStatus" />
            <asp:BoundField DataField="RiskCreatedDate" HeaderText="Created (UTC)" SortExpression="RiskCreatedDate" DataFormatString="{0:d}" />
        </Columns>
    </asp:GridView>
</asp:Panel>
<asp:ObjectDataSource ID="risksSource" runat="server" EnablePaging="true"
    TypeName="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Widgets.RecentRiskDataSource"
    SelectMethod="GetSearchResult" SelectCountMethod="GetSearchResultCount" OnSelecting="risksSource_Selecting" />

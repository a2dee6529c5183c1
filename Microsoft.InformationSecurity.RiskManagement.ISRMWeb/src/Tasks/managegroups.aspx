<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="Microsoft.InformationSecurity.RiskManagement.ISRMWeb.Tasks.managegroups" Title="Manage Task Groups" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Assembly="Microsoft.InformationSecurity.CISF.Web.AjaxExtenders" Namespace="Microsoft.InformationSecurity.CISF.Web.AjaxExtenders" TagPrefix="cisf" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
    <asp:UpdateProgress ID="uprProgress" runat="server">
        <ProgressTemplate>Please wait...</ProgressTemplate>
    </asp:UpdateProgress>
    <asp:UpdatePanel ID="upnlAddGroup" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblErrorMessage" runat="server" />
            <asp:Label ID="lblGroupName" runat="server" Text="New group:" AssociatedControlID="txtNewGroup" />
            <asp:TextBox ID="txtNewGroup" runat="server" MaxLength="100" />
            <asp:RequiredFieldValidator ID="rfvGroupName" runat="server" ControlToValidate="txtNewGroup"
                ErrorMessage="Enter a name for the new group." Text="*" ValidationGroup="NewGroup" />
            <ajaxToolkit:FilteredTextBoxExtender ID="fteGroup" runat="server" TargetControlID="txtNewGroup"
                FilterType="Custom, LowercaseLetters, UppercaseLetters, Numbers" ValidChars=" -_" />
            <ajaxToolkit:TextBoxWatermarkExtender ID="waterMarkGroup" runat="server" TargetControlID="txtNewGroup"
                WatermarkText="Group name" />
            <asp:Button ID="btnNewGroup" runat="server" Text="Add" OnClick="btnNewGroup_Click" ValidationGroup="NewGroup" />
            <asp:ValidationSummary ID="validationSummary" runat="server" ValidationGroup="NewGroup" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="upnlGridView" runat="server">
        <ContentTemplate>
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowSorting="true"
                OnRowDataBound="GridView1_OnRowDataBound" OnSorting="GridView1_OnSorting"
                OnRowEditing="GridView1_OnRowEditing" OnRowUpdating="GridView1_OnRowUpdating"
                OnRowCancelingEdit="GridView1_OnRowCancelingEdit" OnRowDeleting="GridView1_RowDeleting">
                <Columns>
                    <asp:CheckBoxField DataField="Active" HeaderText="Active" SortExpression="Active" ReadOnly="true" />
                    <asp:CommandField ShowEditButton="true" ShowDeleteButton="true" />
                    <asp:TemplateField HeaderText="Name" SortExpression="Name">
                        <ItemTemplate><%# Eval("Name") %></ItemTemplate>
                        <EditItemTemplate>
                            <asp:TextBox ID="NameTextBox" runat="server" Text='<%# Bind("Name") %>' MaxLength="100" />
                        </EditItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="TaskCount" HeaderText="Tasks" SortExpression="TaskCount" ReadOnly="true" />
                    <asp:BoundField DataField="LastUpdatedBy" HeaderText="Updated by" SortExpression="LastUpdatedBy" ReadOnly="true" />
                    <asp:TemplateField HeaderText="Updated" SortExpression="LastUpdatedDate">
                        <ItemTemplate>
                            <asp:Label ID="lblUpdated" runat="server" Text='<%# Eval("LastUpdatedDate", "{0:s}") %>' />
                            <cisf:UTCToLocalExtenderControl ID="utcUpdated" runat="server" TargetControlID="lblUpdated" DateTimeFormatString="g" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="ID" HeaderText="ID" ReadOnly="true" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>

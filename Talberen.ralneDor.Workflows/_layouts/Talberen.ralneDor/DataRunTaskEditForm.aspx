<%@ Page Language="C#" Inherits="Talberen.ralneDor.Workflows.DataRunTaskEditForm, Talberen.ralneDor.Workflows" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<asp:DropDownList ID="ddlStatus" runat="server" />
<asp:Label ID="lblStatus" runat="server" />
<asp:Button ID="btnCompleteTask" runat="server" OnClick="BtnCompleteTask_Click" />
<asp:CheckBox ID="chkTaskComplete" runat="server" />
</asp:Content>

<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageQsDevRole, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblError" runat="server" />
<asp:GridView ID="dgvRoles" runat="server" OnRowDataBound="DgvRoles_RowDataBound" OnPageIndexChanging="DgvRoles_PageIndexChanging" OnRowUpdating="DgvRoles_RowUpdating" AllowPaging="true" />
<asp:Button ID="btnUpdate" runat="server" />
</asp:Content>

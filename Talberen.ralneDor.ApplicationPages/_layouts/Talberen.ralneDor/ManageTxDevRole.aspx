<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.ManageTxDevRole, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblError" runat="server" />
<asp:GridView ID="dgvRoles" runat="server" OnPageIndexChanging="DgvRoles_PageIndexChanging" OnRowUpdating="DgvRoles_RowUpdating" AllowPaging="true" />
</asp:Content>

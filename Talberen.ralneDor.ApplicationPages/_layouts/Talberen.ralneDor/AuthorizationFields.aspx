<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.AuthorizationFields, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:GridView ID="dgvAuthorizationFields" runat="server" OnRowEditing="DgvAuthorizationFields_RowEditing" OnRowCancelingEdit="DgvAuthorizationFields_RowCancelingEdit" OnRowUpdating="DgvAuthorizationFields_RowUpdating" OnRowDeleting="DgvAuthorizationFields_RowDeleting" OnRowCommand="DgvAuthorizationFields_RowCommand" OnPageIndexChanging="DgvAuthorizationFields_PageIndexChanging" AllowPaging="true" />
<input type="hidden" id="hidGridPageindex" runat="server" />
<input type="hidden" id="hidSecTableChanged" runat="server" />
<div id="divDgvAuthorizationFields" runat="server"></div>
<asp:Label ID="lblStatus" runat="server" />
</asp:Content>

<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.Error, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMessage" runat="server" />
<asp:LinkButton ID="lbtnBack" runat="server" />
</asp:Content>

<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.Help, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
</asp:Content>

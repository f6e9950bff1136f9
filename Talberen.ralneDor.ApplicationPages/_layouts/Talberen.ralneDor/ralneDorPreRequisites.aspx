<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.RalneDorPreRequisites, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
</asp:Content>

<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.About, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblProduct" runat="server" />
<asp:Label ID="lblProductname" runat="server" />
<asp:Label ID="lblLicenseAgreement" runat="server" />
<asp:Label ID="lblAboutData" runat="server" />
<asp:Label ID="lblDBVersionId" runat="server" />
<asp:Label ID="lblBuildVersionId" runat="server" />
<asp:Label ID="lblSiteVersionId" runat="server" />
<asp:Label ID="lblDBVersion" runat="server" />
<asp:Label ID="lblBuildVersion" runat="server" />
<asp:Label ID="lblSiteVersion" runat="server" />
</asp:Content>

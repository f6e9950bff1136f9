<%@ Page Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.Activation, Talberen.ralneDor.ApplicationPages" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageTitleInArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:Label ID="lblMsg" runat="server" />
<asp:Label ID="lblPageDescription" runat="server" />
<asp:Label ID="lblActivationInfo" runat="server" />
<asp:Label ID="lblActivationCode" runat="server" />
<asp:Label ID="lblActivationCodeDescription" runat="server" />
<asp:Label ID="lblUserInfo" runat="server" />
<asp:Label ID="lblEmail" runat="server" />
<asp:Label ID="lblWriteEmail" runat="server" />
<asp:Label ID="lblURLForActivation" runat="server" />
<asp:Label ID="lblURLForActivationDesc" runat="server" />
<asp:Label ID="lblSelectActivationFile" runat="server" />
<asp:Label ID="lblSelectActivationFileDesc" runat="server" />
<asp:Label ID="lblDescActivation" runat="server" />
<asp:Label ID="lblDescActivationDesc" runat="server" />
<asp:Button ID="btnActivate" runat="server" OnClick="BtnActivate_Click" />
<asp:FileUpload ID="xmlFileUpload" runat="server" />
<asp:TextBox ID="txtDescription" runat="server" />
<asp:Button ID="btnDownloadXML" runat="server" OnClick="BtnDownloadXML_click" />
<asp:Button ID="btnDownloadXMLOffline" runat="server" OnClick="BtnDownloadXMLOffline_click" />
<asp:TextBox ID="txtActivationCode" runat="server" />
<asp:TextBox ID="txtEmail" runat="server" />
<textarea id="offlineLicenseURL" runat="server"></textarea>
<div id="divOfflineLicenseUrl" runat="server"></div>
</asp:Content>

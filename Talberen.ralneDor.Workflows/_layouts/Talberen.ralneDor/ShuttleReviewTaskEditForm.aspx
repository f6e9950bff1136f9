<%@ Page Language="C#" Inherits="Talberen.ralneDor.Workflows.ShuttleReviewTaskEditForm, Talberen.ralneDor.Workflows" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageHeader %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TreeView ID="treeViewReviewers" runat="server" OnSelectedNodeChanged="TreeViewReviewers_SelectedNodeChanged" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblReviewer" runat="server" />
<asp:Label ID="lblSelectedReviewer" runat="server" />
<asp:Label ID="lblEnterData" runat="server" />
<asp:Label ID="lblSelectReviewerDesc" runat="server" />
<asp:Label ID="lblScheduleDateTime" runat="server" />
<asp:TextBox ID="txtComments" runat="server" />
<asp:DropDownList ID="ddlStatus" runat="server" OnSelectedIndexChanged="DdlStatus_indexchanged" AutoPostBack="true" />
<asp:XmlDataSource ID="xmlDataSource1" runat="server" />
<asp:Button ID="btnCompleteTask" runat="server" OnClick="BtnCompleteTask_Click" />
<div id="divSAPServer" runat="server"></div>
<div id="divSelectedReviewer" runat="server"></div>
<div id="divSchedule" runat="server"></div>
<div id="divPublishAsWebService" runat="server"></div>
<asp:DropDownList ID="ddlSAPServer" runat="server" />
<asp:CheckBox ID="chkTaskComplete" runat="server" />
<asp:CheckBox ID="chkPublishAsWebService" runat="server" />
</asp:Content>

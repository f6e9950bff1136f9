<%@ Page Language="C#" Inherits="Talberen.ralneDor.ShuttleReviewWorkflow.ShuttleDataCollectorTaskForm, Talberen.ralneDor.Workflows" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= strPageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= strPageHeader %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<asp:TreeView ID="treeViewReviewers" runat="server" OnSelectedNodeChanged="TreeViewReviewers_SelectedNodeChanged" />
<asp:Label ID="lblMessage" runat="server" />
<asp:Label ID="lblDataReviewProcess" runat="server" />
<asp:Label ID="lblDataReviewProcessMultiple" runat="server" />
<asp:Label ID="lblSAPServer" runat="server" />
<asp:Label ID="lblSelectedReviewer" runat="server" />
<asp:Label ID="lblEnterData" runat="server" />
<asp:Label ID="lblFileNameValue" runat="server" />
<asp:Label ID="lblReviewer" runat="server" />
<asp:DropDownList ID="ddlDataReviewProcess" runat="server" OnSelectedIndexChanged="DdlDataReviewProcess_indexchanged" AutoPostBack="true" />
<asp:RadioButton ID="rdoNone" runat="server" />
<asp:RadioButton ID="rdoReviewCreator" runat="server" />
<asp:RadioButton ID="rdoSystemPost" runat="server" />
<asp:RadioButton ID="rdoAutoPostNow" runat="server" />
<SharePoint:DateTimeControl ID="dtStartDate" runat="server" />
<asp:RadioButton ID="rdoAutoPostSchedule" runat="server" />
<asp:DropDownList ID="ddlSAPServer" runat="server" />
<asp:XmlDataSource ID="xmlDataSource1" runat="server" />
<asp:Button ID="btnCompleteTask" runat="server" OnClick="BtnCompleteTask_Click" />
<div id="divAutoPost" runat="server"></div>
<div id="divSAPServer" runat="server"></div>
<div id="divSelectedReviewer" runat="server"></div>
<div id="divAuto" runat="server"></div>
<div id="divAutoSchedule" runat="server"></div>
<div id="divSchedule" runat="server"></div>
<div id="divPublishAsWebService" runat="server"></div>
<asp:CheckBox ID="chkTaskComplete" runat="server" />
<asp:CheckBox ID="chkPublishAsWebService" runat="server" />
<asp:CheckBox ID="chkFileAsAttachment" runat="server" />
<SharePoint:SPGridView ID="grdMultiple" runat="server" OnRowDataBound="GrdMultiple_RowDataBound" />
<asp:Label ID="lblReviewProcessDesc" runat="server" />
<asp:Label ID="lblSelectReviewerDesc" runat="server" />
</asp:Content>

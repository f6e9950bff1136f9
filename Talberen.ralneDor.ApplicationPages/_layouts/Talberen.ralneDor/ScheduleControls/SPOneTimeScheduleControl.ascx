<%@ Control Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SPOneTimeScheduleControl, Talberen.ralneDor.ApplicationPages" %>
<asp:TextBox ID="beginYearTextBox" runat="server" />
<asp:TextBox ID="beginMonthTextBox" runat="server" />
<asp:TextBox ID="beginDayTextBox" runat="server" />
<asp:TextBox ID="beginHourTextBox" runat="server" />
<asp:TextBox ID="beginMinuteTextBox" runat="server" />
<asp:TextBox ID="beginSecondTextBox" runat="server" />

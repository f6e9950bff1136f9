<%@ Control Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SPMonthlyScheduleControl, Talberen.ralneDor.ApplicationPages" %>
<asp:TextBox ID="beginDayTextBox" runat="server" />
<asp:TextBox ID="beginHourTextBox" runat="server" />
<asp:TextBox ID="beginMinuteTextBox" runat="server" />
<asp:TextBox ID="beginSecondTextBox" runat="server" />
<asp:TextBox ID="endDayTextBox" runat="server" />
<asp:TextBox ID="endHourTextBox" runat="server" />
<asp:TextBox ID="endMinuteTextBox" runat="server" />
<asp:TextBox ID="endSecondTextBox" runat="server" />

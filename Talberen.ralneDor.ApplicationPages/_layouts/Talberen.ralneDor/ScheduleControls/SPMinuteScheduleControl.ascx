<%@ Control Language="C#" Inherits="Talberen.ralneDor.ApplicationPages.SPMinuteScheduleControl, Talberen.ralneDor.ApplicationPages" %>
<asp:TextBox ID="beginSecondTextBox" runat="server" />
<asp:TextBox ID="endSecondTextBox" runat="server" />
<asp:TextBox ID="intervalTextBox" runat="server" />

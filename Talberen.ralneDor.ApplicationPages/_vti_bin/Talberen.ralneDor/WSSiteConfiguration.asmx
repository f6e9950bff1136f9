<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSSiteConfiguration, Talberen.ralneDor.ApplicationPages" %>

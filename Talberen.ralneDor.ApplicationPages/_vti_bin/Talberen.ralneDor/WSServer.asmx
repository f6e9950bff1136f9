<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSServer, Talberen.ralneDor.ApplicationPages" %>

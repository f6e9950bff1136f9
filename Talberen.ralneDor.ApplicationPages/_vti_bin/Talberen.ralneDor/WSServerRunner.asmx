<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSServerRunner, Talberen.ralneDor.ApplicationPages" %>

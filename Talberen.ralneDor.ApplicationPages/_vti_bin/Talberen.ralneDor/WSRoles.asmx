<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSRoles, Talberen.ralneDor.ApplicationPages" %>

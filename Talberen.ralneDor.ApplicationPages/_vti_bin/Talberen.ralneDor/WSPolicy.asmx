<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSPolicy, Talberen.ralneDor.ApplicationPages" %>

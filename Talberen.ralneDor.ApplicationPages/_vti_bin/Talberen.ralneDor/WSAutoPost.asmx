<%@ WebService Language="C#" Class="Talberen.ralneDor.ApplicationPages.WSAutoPost, Talberen.ralneDor.ApplicationPages" %>

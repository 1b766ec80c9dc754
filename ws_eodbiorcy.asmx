<%@ WebService Language="C#" Class="welrotix.ws_eodbiorcy" %>

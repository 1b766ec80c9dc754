<%@ WebService Language="C#" Class="welrotix.ws_eodbiorca" %>

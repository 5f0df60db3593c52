<%@ Application Language="C#" Inherits="melteno.site.UI.Global" %>

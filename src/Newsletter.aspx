<%@ Page Language="C#" Inherits="melteno.site.UI.Newsletter" %>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="GT.alroto.GT.agtgetbackprtSearch" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_SEARCH"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_SEARCH"] %></h2>
<table id="fields" border="1">
<tr><th>no</th><td id="no"><%: no %></td></tr>
<tr><th>Viewexpr</th><td id="Viewexpr"><%: Viewexpr %></td></tr>
</table>
</body>
</html>

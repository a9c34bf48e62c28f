<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackauto" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_AUTO"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_AUTO"] %></h2>
<table id="fields" border="1">
<tr><th>getbackno</th><td id="getbackno"><%: getbackno %></td></tr>
<tr><th>dotlen</th><td id="dotlen"><%: dotlen %></td></tr>
<tr><th>editmode</th><td id="editmode"><%: editmode %></td></tr>
</table>
</body>
</html>

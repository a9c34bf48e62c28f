<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackchkedit" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_CHK"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_CHK"] %></h2>
<table id="fields" border="1">
<tr><th>getbackchkno</th><td id="getbackchkno"><%: getbackchkno %></td></tr>
<tr><th>leditmode</th><td id="leditmode"><%: leditmode %></td></tr>
<tr><th>flowtype</th><td id="flowtype"><%: flowtype %></td></tr>
<tr><th>ifsizerun</th><td id="ifsizerun"><%: ifsizerun %></td></tr>
<tr><th>ifusepeeqty</th><td id="ifusepeeqty"><%: ifusepeeqty %></td></tr>
<tr><th>ifgetselpdvend</th><td id="ifgetselpdvend"><%: ifgetselpdvend %></td></tr>
</table>
<!-- #include file="flowpage.inc" -->
</body>
</html>

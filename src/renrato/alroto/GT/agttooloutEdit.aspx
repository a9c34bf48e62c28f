<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agttooloutEdit" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_TOOLOUT"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_TOOLOUT"] %></h2>
<table id="fields" border="1">
<tr><th>tooloutno</th><td id="tooloutno"><%: tooloutno %></td></tr>
<tr><th>leditmode</th><td id="leditmode"><%: leditmode %></td></tr>
<tr><th>flowtype</th><td id="flowtype"><%: flowtype %></td></tr>
<tr><th>gthavepd</th><td id="gthavepd"><%: gthavepd %></td></tr>
<tr><th>getqtyoversto</th><td id="getqtyoversto"><%: getqtyoversto %></td></tr>
<tr><th>ifsizerun</th><td id="ifsizerun"><%: ifsizerun %></td></tr>
<tr><th>bavendsel</th><td id="bavendsel"><%: bavendsel %></td></tr>
<tr><th>ifautostore</th><td id="ifautostore"><%: ifautostore %></td></tr>
</table>
<!-- #include file="flowpage.inc" -->
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetMatEdit" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_AGTGETMAT"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_AGTGETMAT"] %></h2>
<table id="fields" border="1">
<tr><th>getmatno</th><td id="getmatno"><%: getmatno %></td></tr>
<tr><th>leditmode</th><td id="leditmode"><%: leditmode %></td></tr>
<tr><th>flowtype</th><td id="flowtype"><%: flowtype %></td></tr>
<tr><th>gthavepd</th><td id="gthavepd"><%: gthavepd %></td></tr>
<tr><th>getqtyoversto</th><td id="getqtyoversto"><%: getqtyoversto %></td></tr>
<tr><th>ifsizerun</th><td id="ifsizerun"><%: ifsizerun %></td></tr>
<tr><th>bavendsel</th><td id="bavendsel"><%: bavendsel %></td></tr>
<tr><th>ifautostore</th><td id="ifautostore"><%: ifautostore %></td></tr>
<tr><th>ifgetvendauto</th><td id="ifgetvendauto"><%: ifgetvendauto %></td></tr>
<tr><th>ifusepeeqty</th><td id="ifusepeeqty"><%: ifusepeeqty %></td></tr>
<tr><th>ifgetselpdvend</th><td id="ifgetselpdvend"><%: ifgetselpdvend %></td></tr>
</table>
<!-- #include file="flowpage.inc" -->
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackbatqtyitem" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_BATQTY"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_BATQTY"] %></h2>
<table id="fields" border="1">
<tr><th>partno</th><td id="partno"><%: partno %></td></tr>
<tr><th>seqno</th><td id="seqno"><%: seqno %></td></tr>
<tr><th>qty</th><td id="qty"><%: qty %></td></tr>
<tr><th>unitrate</th><td id="unitrate"><%: unitrate %></td></tr>
<tr><th>dotlen</th><td id="dotlen"><%: dotlen %></td></tr>
<tr><th>editmode</th><td id="editmode"><%: editmode %></td></tr>
<tr><th>getbackno</th><td id="getbackno"><%: getbackno %></td></tr>
<tr><th>flowtype</th><td id="flowtype"><%: flowtype %></td></tr>
</table>
</body>
</html>

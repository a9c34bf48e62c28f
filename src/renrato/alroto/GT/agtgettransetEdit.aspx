<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgettransetEdit" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_TRANSET"] %></title></head>
<body>
<h2><%: LanguageTags["GT_TRANSET"] %></h2>
<table id="fields" border="1">
<tr><th>setid</th><td id="setid"><%: setid %></td></tr>
</table>
<%: LanguageTags["GT_COMPANY"] %> <select id="compid"><%= optionstr %></select>
<h3><%: LanguageTags["GT_USERS"] %></h3>
<table id="vollist" border="1">
<asp:Repeater id="VolUserList" runat="server"><ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Eval("volno")) %></td><td><%# HttpUtility.HtmlEncode(Eval("volname")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</body>
</html>

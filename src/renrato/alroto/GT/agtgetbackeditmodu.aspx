<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackeditmodu" %>
<html>
<head><meta charset="utf-8" /><title><%: title %> <%: LanguageTags["GT_CHECK"] %></title></head>
<body>
<h2><%: title %> <%: LanguageTags["GT_CHECK"] %></h2>
<table id="fields" border="1">
<tr><th>title</th><td id="title"><%: title %></td></tr>
<tr><th>modno</th><td id="modno"><%: modno %></td></tr>
</table>
<h3><%: LanguageTags["GT_USERS"] %></h3>
<table id="vollist" border="1">
<asp:Repeater id="VolnoList" runat="server"><ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Eval("volno")) %></td><td><%# HttpUtility.HtmlEncode(Eval("volname")) %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
</body>
</html>

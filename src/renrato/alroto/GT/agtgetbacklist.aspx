<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbacklist" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_LIST"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_AGTGETBACK"] %><%: LanguageTags["GT_LIST"] %></h2>
</body>
</html>

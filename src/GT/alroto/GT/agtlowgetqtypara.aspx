<%@ Page Language="C#" AutoEventWireup="false" Inherits="GT.alroto.GT.agtlowgetqtypara" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_LOWGETQTYPARA"] %></title></head>
<body>
<h2><%: LanguageTags["GT_LOWGETQTYPARA"] %></h2>
</body>
</html>

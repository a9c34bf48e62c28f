<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackSearch" %>
<html>
<head><meta charset="utf-8" /><title>登框申領單查詢</title></head>
<body>
<h2>登框申領單查詢</h2>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetmatSearch" %>
<html>
<head><meta charset="utf-8" /><title>材料申領單查詢</title></head>
<body>
<h2>材料申領單查詢</h2>
</body>
</html>

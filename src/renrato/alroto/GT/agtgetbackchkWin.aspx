<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.GT.agtgetbackchkWin" %>
<html>
<head><meta charset="utf-8" /><title><%: LanguageTags["GT_MANAGE_CHK"] %><%: LanguageTags["GT_LINE"] %></title></head>
<body>
<h2><%: LanguageTags["GT_MANAGE_CHK"] %><%: LanguageTags["GT_LINE"] %></h2>
<table id="fields" border="1">
<tr><th>partno</th><td id="partno"><%: partno %></td></tr>
<tr><th>partdesc</th><td id="partdesc"><%: partdesc %></td></tr>
<tr><th>unitdesc</th><td id="unitdesc"><%: unitdesc %></td></tr>
<tr><th>seqno</th><td id="seqno"><%: seqno %></td></tr>
<tr><th>sendqty</th><td id="sendqty"><%: sendqty %></td></tr>
<tr><th>sizes</th><td id="sizes"><%: sizes %></td></tr>
<tr><th>table</th><td id="table"><%: table %></td></tr>
<tr><th>fldvalue</th><td id="fldvalue"><%: fldvalue %></td></tr>
<tr><th>fldname</th><td id="fldname"><%: fldname %></td></tr>
<tr><th>sortno</th><td id="sortno"><%: sortno %></td></tr>
<tr><th>chname</th><td id="chname"><%: chname %></td></tr>
<tr><th>canedit</th><td id="canedit"><%: canedit %></td></tr>
</table>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExcelExport" %>
<!DOCTYPE html>
<html>
<head><title>Excel export</title></head>
<body>
    <form runat="server"></form>
</body>
</html>

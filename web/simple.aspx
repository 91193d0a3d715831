<%@ Page Language="C#" %>
<%@ Register TagPrefix="apl" Namespace="DalvaTia" Assembly="temp" %>
<html>
<body>
  <apl:SimpleCtl runat="server" />
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register TagPrefix="apl" Namespace="Tutorial" Assembly="tutorial" %>
<html>
<body>
  <apl:index runat="server" />
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register TagPrefix="apl" Namespace="DalvaTia" Assembly="temp" %>
<html>
<body>
  <form runat="server">
    <apl:TemperatureConverterCtl2 id="conv" runat="server" />
  </form>
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register TagPrefix="apl" Namespace="DalvaTia" Assembly="temp" %>
<script runat="server">
  void Exported(object sender, DalvaTia.ExportEventArgs e)
  {
    Result.Text = HttpUtility.HtmlEncode("Exported: " + e.Centigrade + " C = " + e.Fahrenheit + " F");
  }
</script>
<html>
<body>
  <form runat="server">
    <apl:TemperatureConverterCtl3 id="conv" runat="server" OnExport="Exported" />
    <asp:Label id="Result" runat="server" />
  </form>
</body>
</html>

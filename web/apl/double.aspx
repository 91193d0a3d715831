<%@ Page Language="apl" %>
<script runat="server">
∇ Double args
  Result.Text←⍕2×System.Double.Parse Number.Text
∇
</script>
<html>
<body>
  <form runat="server">
    <asp:TextBox id="Number" runat="server" />
    <asp:Button id="Go" Text="Double" OnClick="Double" runat="server" />
    <asp:Label id="Result" runat="server" />
  </form>
</body>
</html>

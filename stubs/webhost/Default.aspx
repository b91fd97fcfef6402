<%@ Page Language="C#" %>
<%-- Example host page: places the web parts of 004 and 006, as a SharePoint page would. --%>
<%@ Register TagPrefix="aw" Namespace="DisposingSharedRes" Assembly="DisposingSharedRes" %>
<%@ Register TagPrefix="aw" Namespace="Impersonation" Assembly="Impersonation" %>
<html>
<body>
  <form runat="server">
    <h3>SRDisposal</h3>
    <aw:SRDisposal ID="disposal" runat="server" />
    <h3>ImpersonationDemo</h3>
    <aw:ImpersonationDemo ID="impersonation" runat="server" />
  </form>
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register TagPrefix="prep" Namespace="PREPWebPartLibrary20" Assembly="PREPWebPartLibrary20" %>
<html>
<head><title>PREP Peer Review</title></head>
<body>
  <form id="PREPForm" runat="server">
    <h2>Assignments</h2>
    <prep:PREPAssignmentWebPart20 ID="Assignments" runat="server" />
    <h2>PREP Matrix</h2>
    <prep:PREPMatrixWebPart20 ID="Matrix" runat="server" TraceEnabled="true" />
    <h2>Alerts</h2>
    <prep:UserAlerts ID="Alerts" runat="server" />
  </form>
</body>
</html>

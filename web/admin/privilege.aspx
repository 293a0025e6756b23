<%@ Page Language="C#" Inherits="PrivilegeListPage" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Collections.Generic" %>
<html><body>
<h1>Privileges of role <%= CurrentRoleID %> on instance <%= CurrentInstanceID %> (<%= CurrentLang %>)</h1>
<table>
<% DataTable operations;
   using (CalbeRio.SystemModule.Module.Object.IOperation list = (CalbeRio.SystemModule.Module.Object.IOperation)Manager.CreateObject("Module.Object.Operation", 0, ContentLang, false))
   {
       operations = list.List(-1, -1, (Dictionary<string, object>)null, null);
   }
   foreach (DataRow obj in ObjectTable.Rows) { %>
  <tr><th><%= obj["FullName"] %></th><td>
  <% foreach (DataRow operation in operations.Select("P1810_8_99='" + obj["P1810_6_102"] + "'")) { %>
    <span class="<%= HasPrivilege(operation) ? "held" : "not-held" %>" data-privilege="<%= GetPrivilegeID(operation) %>"><%= operation["P1810_8_101"] %></span>
  <% } %>
  </td></tr>
<% } %>
</table>
</body></html>

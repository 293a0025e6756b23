<%@ Page Language="C#" Inherits="SubInstancesPage" %>
<%@ Import Namespace="System.Data" %>
<html><body>
<h1>Sub-instances of instance <%= InstanceID %></h1>
<ul>
<% foreach (DataRow row in SubInstances.Rows) { %>
  <li><a href="?Default=<%= row["ID"] %>|<%= row["InnerID"] %>"><%= row["Name"] %></a><%= (bool)row["IsDefault"] ? " (default)" : "" %></li>
<% } %>
</ul>
</body></html>

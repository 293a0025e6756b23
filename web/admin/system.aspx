<%@ Page Language="C#" Inherits="SystemPage" %>
<html><body>
<h1><%= Instance["P1810_3_58" + PageLang] %></h1>
<p>Content language: <%= CurrentLanguage %></p>
<p>Administration pages: <%= AdminPath %></p>
<p>File browser: <%= AdminBrowserURL %></p>
</body></html>

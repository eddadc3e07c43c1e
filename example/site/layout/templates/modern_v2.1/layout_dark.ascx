<%@ Control Language="C#" %><div class="layout">modern layout 2.1, dark variant</div>

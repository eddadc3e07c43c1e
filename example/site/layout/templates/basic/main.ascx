<%@ Control Language="C#" %><div class="main">main page</div>

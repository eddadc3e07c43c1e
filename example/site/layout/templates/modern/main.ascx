<%@ Control Language="C#" %><div class="main">modern main</div>
